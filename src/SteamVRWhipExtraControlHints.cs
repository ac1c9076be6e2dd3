/*
 * Shows the extra whip hint on the right controller for two seconds, under the same conditions as
 * the whip walkthrough: motion mode, whip unlocked and a melee tool present. The cached
 * shutdownAction lets Shutdown remove the same timer it added, so an early Shutdown cancels the
 * pending one.
 */
using static HintManager;
using System;
using UnityEngine;

public class SteamVRWhipExtraControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.WHIPEXTRA; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo extraInfo = null;

    private Action shutdownAction;
    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    private void Awake()
    {
        shutdownAction = new Action(Shutdown);
    }
    bool IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP))
        {
            return false;
        }
        if (melee == null)
        {
            return false;
        }

        _initialized = true;
        WhipExtraHints();

        return true;
    }

    private void WhipExtraHints()
    {
        ShowControlHintRight(extraInfo);
        TimerManager.AddTimer(2f, shutdownAction);
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((IHintDisplay)this).hint);
            TimerManager.RemoveTimer(shutdownAction);
        }
    }
}
