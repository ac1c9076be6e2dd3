/*
 * Shows right-hand baton hints for weak points: equip the baton, jab, then hold it in place. The
 * hint clears when a weak point finishes. This class keeps its own _initialized flag, hint helper
 * and HintManager registration in OnEnable and OnDisable. Tool start and stop events switch
 * between the unequipped and jab hints. While the baton is equipped the class joins
 * WeakPointBase's start list, and a start then adds it to the stop and finish lists.
 */
using ExtensionMethods;
using UnityEngine;

public class MoveJabSwitchControlHints : JabSwitchControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsMove.MoveHint batonNotEquipped;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint jabBaton;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint holdBaton;

    /// <summary>
    /// Looked up on every access. It can be null, which ShowControlHintRight checks.
    /// </summary>
    private ControllerControlHintsMove moveHintManagerRight { get { return ControllerControlHintsMove.instanceRight; } }

    private bool _initialized = false;
    /// <summary>
    /// Objects switched on with the latest hint, switched off before the next one shows.
    /// </summary>
    private GameObject[] _lastShow;

    private HintManager hintManager { get { return HintManager.instance; } }
    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.JABSWITCH; }
    }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
            return false;

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON))
            return false;
        if (melee == null)
            return false;

        _initialized = true;

        // Whether the baton object is active in the hierarchy decides the starting hint and which
        // tool event is awaited.
        if (melee.gameObject.activeInHierarchy)
        {
            melee.OnStopTool += OnStopTool;
            OnMeleeEquipped();
        }
        else
        {
            melee.OnStartTool += OnStartTool;
            OnMeleeUnequipped();
        }

        return true;
    }

    /// <summary>
    /// When HintManager stops this display, the same guarded teardown runs.
    /// </summary>
    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    void HideLastShowObjects()
    {
        if (_lastShow != null)
        {
            foreach (var go in _lastShow)
                go.SetActive(false);
            _lastShow = null;
        }
    }

    void ShowControlHintRight(ControllerControlHintsMove.MoveHint hint)
    {
        // With no right-hand manager nothing is shown and _lastShow stays as it was.
        if (moveHintManagerRight != null)
        {
            HideLastShowObjects();
            _lastShow = hint.show;
            if (!string.IsNullOrEmpty(hint.locString.mTerm))
                moveHintManagerRight.ShowControlHint(hint.locString.ToString(), hint.target, (int)hint.buttons);
            else
            {
                // A hint without a localization term still shows its plain text, but logs an error
                // naming this object.
                UnityEngine.Debug.LogError(name + " is using a hint with out a loc string! " + hint.text, this);
                moveHintManagerRight.ShowControlHint(hint.text, hint.target, (int)hint.buttons);
            }
            foreach (var go in hint.show)
                go.SetActive(true);
        }
    }

    void OnEnable()
    {
        // Registration follows the enabled state, and disabling also tears the hint down.
        HintManager.AddDisplay(this);
    }

    void OnDisable()
    {
        HintManager.RemoveDisplay(this);
        Shutdown();
    }

    void OnStartTool(PlayerHandTool pht)
    {
        // Each tool handler switches listening to the opposite event, so only one of start or stop
        // is subscribed at a time.
        melee.OnStartTool -= OnStartTool;
        melee.OnStopTool += OnStopTool;
        OnMeleeEquipped();
    }

    void OnStopTool(PlayerHandTool pht)
    {
        melee.OnStartTool += OnStartTool;
        melee.OnStopTool -= OnStopTool;
        OnMeleeUnequipped();
    }

    void OnMeleeUnequipped()
    {
        ShowControlHintRight(batonNotEquipped);
        // Unequipping takes this object out of all three weak-point lists.
        WeakPointBase.OnWeakPointStart.RemoveSwap(this);
        WeakPointBase.OnWeakPointStop.RemoveSwap(this);
        WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
    }

    void OnMeleeEquipped()
    {
        ShowControlHintRight(jabBaton);
        WeakPointBase.OnWeakPointStart.Add(this);
    }

    /// <summary>
    /// A weak point has started: listen for its stop and finish, and show the hold hint.
    /// </summary>
    public override bool OnWeakPointStart()
    {
        WeakPointBase.OnWeakPointStop.Add(this);
        WeakPointBase.OnWeakPointFinish.Add(this);
        ShowControlHintRight(holdBaton);
        return true;
    }

    public override bool OnWeakPointStop()
    {
        // A stop without a finish drops the finish listener and returns to the jab hint. The stop
        // listener stays.
        WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
        OnMeleeEquipped();
        return true;
    }

    public override bool OnWeakPointFinished()
    {
        // Finishing clears the hint and tears down. Unlike the other two handlers, this one
        // returns false.
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
        return false;
    }

    void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            moveHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            melee.OnStartTool -= OnStartTool;
            melee.OnStopTool -= OnStopTool;
            WeakPointBase.OnWeakPointStart.RemoveSwap(this);
            WeakPointBase.OnWeakPointStop.RemoveSwap(this);
            WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
        }
    }
}
