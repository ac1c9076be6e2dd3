/*
 * Teaches melee swings in motion mode, using hammer hints when the hammer is unlocked and baton
 * hints otherwise. Tool start and stop events switch the right-hand hint between the unequipped
 * and swing hints, and each equip resets a swing counter. A melee hit clears the hint at any time.
 * After enough swings, the hammerWiff or batonWiff hint appears, and a 5-second timer then clears
 * the hint through the same handler.
 */
using UnityEngine;

public class MoveMeleeControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsMove.MoveHint hammerNotEquipped;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint hammerSwing;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint hammerWiff;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint batonNotEquipped;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint batonSwing;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint batonWiff;

    /// <summary>
    /// Swings since the tool was last equipped.
    /// </summary>
    private int _wiffCount;

    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.HITSTUFF; }
    }

    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
            return false;

        // Either unlock is enough for the hint to run.
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON) && !PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
            return false;
        if (melee == null)
            return false;

        _initialized = true;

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

        // The hit subscription lasts for the whole hint, equipped or not.
        PlayerToolMelee.OnMeleeHit += OnMeleeHit;

        return true;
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
        // The hammer takes precedence even when the baton is also unlocked.
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
            ShowControlHintRight(hammerNotEquipped);
        else
            ShowControlHintRight(batonNotEquipped);
    }

    void OnMeleeEquipped() 
    {
        // The count restarts on every equip, so unequipping and re-equipping gives five more free
        // swings.
        _wiffCount = 0;
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
            ShowControlHintRight(hammerSwing);
        else
            ShowControlHintRight(batonSwing);

        // OnMeleeEquipped can run more than once while the hint is up, so any earlier
        // subscription is removed first and Shutdown only has one handler to remove.
        PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
        PlayerToolMelee.OnMeleeSwing += OnMeleeSwing;
    }

    void OnMeleeSwing()
    {
        // Trace: after equip the count is 0, so swings one to five show nothing. The sixth makes
        // it 6, which exceeds 5 and switches the hint.
        _wiffCount++;
        if (_wiffCount > 5)
        {
            if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
                ShowControlHintRight(hammerWiff);
            else
                ShowControlHintRight(batonWiff);

            // Counting stops after the switch, so the timer is added only once per equip.
            PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
            // The timer calls OnMeleeHit, so the hint clears after 5 seconds even without a hit. A
            // real hit first runs Shutdown, which removes this timer.
            TimerManager.AddTimer(5.0f, OnMeleeHit);
        }
    }

    void OnMeleeHit()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            moveHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            melee.OnStartTool -= OnStartTool;
            melee.OnStopTool -= OnStopTool;
            PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
            PlayerToolMelee.OnMeleeHit -= OnMeleeHit;
            // The timer is removed so that, after a real hit, it cannot call OnMeleeHit and clear
            // the hint again.
            TimerManager.RemoveTimer(OnMeleeHit);
        }
    }
}
