/*
 * Hints the baton against weak points on the right hand. An equip hint shows while the melee tool
 * is inactive, a jab hint once it is equipped, and a hold hint while a weak point is engaged;
 * finishing a weak point clears the hint. The class keeps its own _initialized flag, right-hand
 * manager and show helper, and registers itself with HintManager in OnEnable and OnDisable.
 * Weak-point callbacks go onto WeakPointBase lists with Add and come off with RemoveSwap.
 * OnStartTool and OnStopTool each swap in the other one, so only the next transition is listened
 * for.
 */
using UnityEngine;
using ExtensionMethods;

public class OculusJabSwitchControlHints : JabSwitchControlHintsBase, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.JABSWITCH; }
    }

    [SerializeField]
    private OculusControlHintManager.HintInfo batonNotEquipped;
    [SerializeField]
    private OculusControlHintManager.HintInfo jabBaton;
    [SerializeField]
    private OculusControlHintManager.HintInfo holdBaton;

    private bool _initialized;

    //Can pass right or left here... right now just hard coded to right
    protected OculusControlHintManager controlHintManagerRight
    {
        get { return OculusControlHintManager.instanceRight; }
    }

    private HintManager hintManager
    {
        get { return HintManager.instance; }
    }

    private PlayerToolMelee melee
    {
        get { return PlayerToolMelee.instance; }
    }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON))
        {
            return false;
        }

        if (melee == null)
        {
            return false;
        }

        _initialized = true;

        // Equipped is read from whether the melee tool's GameObject is active in the hierarchy.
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

    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    protected void ShowControlHintRight(OculusControlHintManager.HintInfo hintInfo)
    {
        // With no right-hand manager the hint is silently not shown.
        if (controlHintManagerRight != null)
        {
            controlHintManagerRight.ShowControlHint(hintInfo);
        }
    }

    private void OnEnable()
    {
        HintManager.AddDisplay(this);
    }

    private void OnDisable()
    {
        HintManager.RemoveDisplay(this);
        // Disabling unregisters the display and tears down any running hint.
        Shutdown();
    }

    void OnStartTool(PlayerHandTool pht)
    {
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
        // Unequipping removes all three weak-point registrations, so no hold hint can appear
        // without the baton.
        WeakPointBase.OnWeakPointStart.RemoveSwap(this);
        WeakPointBase.OnWeakPointStop.RemoveSwap(this);
        WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
    }

    void OnMeleeEquipped()
    {
        ShowControlHintRight(jabBaton);

        // Only the start list is joined while equipped; stop and finish are added once a weak
        // point starts.
        WeakPointBase.OnWeakPointStart.Add(this);
    }

    public override bool OnWeakPointStart()
    {
        WeakPointBase.OnWeakPointStop.Add(this);
        WeakPointBase.OnWeakPointFinish.Add(this);

        ShowControlHintRight(holdBaton);

        return true;
    }

    public override bool OnWeakPointStop()
    {
        // Stopping a weak point leaves the finish list and returns to the jab hint.
        WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
        OnMeleeEquipped();

        return true;
    }

    public override bool OnWeakPointFinished()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();

        return false;
    }

    private void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            melee.OnStartTool -= OnStartTool;
            melee.OnStopTool -= OnStopTool;
            WeakPointBase.OnWeakPointStart.RemoveSwap(this);
            WeakPointBase.OnWeakPointStop.RemoveSwap(this);
            WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
        }
    }
}
