/*
 * Shows a single extra whip hint to a gamepad player who has the whip unlocked, and hides it after
 * 2 seconds.
 */
using UnityEngine;
using System;

public class RewiredWhipExtraControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField] RewiredControlHintManager.HintInfo extraInfo;

    PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    /// <summary>
    /// Cached in Awake so the timer added in WhipExtraHints and the one removed in Shutdown are the
    /// same delegate instance.
    /// </summary>
    Action shutdownAction;

    void Awake()
    {
        shutdownAction = Shutdown;
    }

	#region HintManager.IHintDisplay

	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.WHIPEXTRA; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode) return false;
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP)) return false;

		_initialized = true;

		WhipExtraHints();

		return true;
	}

	#endregion

	void WhipExtraHints()
	{
		ShowControlHint(extraInfo);
		TimerManager.AddTimer(2f, shutdownAction);
	}

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            if (controlHintManager != null)
            {
                controlHintManager.HideControlHint();
            }
            HintManager.StopHint((this as HintManager.IHintDisplay).hint);
            // Removing the timer covers a Shutdown that is reached before the 2 seconds pass.
            TimerManager.RemoveTimer(shutdownAction);
        }
    }
}
