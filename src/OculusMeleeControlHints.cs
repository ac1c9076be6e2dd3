/*
 * Shows a right-hand hint for swinging the melee tool. The hammer variant is used whenever the
 * hammer is unlocked, and the baton variant otherwise. The equip state is tracked through the
 * tool's start and stop events, with only the next transition subscribed. Any melee hit clears the
 * hint. Each equip resets a swing count; after more than five swings the hammerWiff or batonWiff
 * hint appears, and the hint is cleared 5 seconds later.
 */
using UnityEngine;

public class OculusMeleeControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.HITSTUFF; }
    }

    [SerializeField]
    private OculusControlHintManager.HintInfo hammerNotEquipped;
    [SerializeField]
    private OculusControlHintManager.HintInfo hammerSwing;
    [SerializeField]
    private OculusControlHintManager.HintInfo hammerWiff;
    [SerializeField]
    private OculusControlHintManager.HintInfo batonNotEquipped;
    [SerializeField]
    private OculusControlHintManager.HintInfo batonSwing;
    [SerializeField]
    private OculusControlHintManager.HintInfo batonWiff;

    private int _wiffCount;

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

        // Requires at least one of the baton or hammer to be unlocked.
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON) && !PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            return false;
        }

        if (melee == null)
        {
            return false;
        }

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

        // Subscribed whether or not the tool is equipped, so a hit in either state finishes the
        // hint.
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
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            ShowControlHintRight(hammerNotEquipped);
        }
        else
        {
            ShowControlHintRight(batonNotEquipped);
        }
    }

    void OnMeleeEquipped()
    {
        // Counting restarts on every equip.
        _wiffCount = 0;

        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            ShowControlHintRight(hammerSwing);
        }
        else
        {
            ShowControlHintRight(batonSwing);
        }

        // Any earlier subscription is removed first so re-equipping keeps a single one.
        PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
        PlayerToolMelee.OnMeleeSwing += OnMeleeSwing;
    }

    void OnMeleeSwing()
    {
        _wiffCount++;

        // Example: swings one to five change nothing. The sixth shows the miss hint, stops
        // counting and schedules OnMeleeHit, which clears the hint, 5 seconds later.
        if (_wiffCount > 5)
        {
            if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
            {
                ShowControlHintRight(hammerWiff);
            }
            else
            {
                ShowControlHintRight(batonWiff);
            }

            PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;

            // OnMeleeHit doubles as the timer callback, and Shutdown passes the same method to
            // RemoveTimer.
            TimerManager.AddTimer(5f, OnMeleeHit);
        }
    }

    void OnMeleeHit()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    /// <summary>
    /// Also removes the 5-second timer, so the clear cannot fire after an earlier hit has already
    /// ended the hint.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            melee.OnStartTool -= OnStartTool;
            melee.OnStopTool -= OnStopTool;
            PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
            PlayerToolMelee.OnMeleeHit -= OnMeleeHit;
            TimerManager.RemoveTimer(OnMeleeHit);
        }
    }
}
