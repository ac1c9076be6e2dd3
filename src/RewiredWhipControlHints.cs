/*
 * Teaches a gamepad player who has the whip unlocked to aim and crack it, then to pull once it has
 * connected, followed by a short extra hint. PlayerToolWhip events move it between the waiting,
 * connected and pulled steps, subscribing and unsubscribing as the step changes. A 30 second timer
 * ends it if the player never pulls; after a pull it ends 1 plus 2 seconds later.
 */
using UnityEngine;
using System;

public class RewiredWhipControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField] RewiredControlHintManager.HintInfo aimAndWhip;
	[SerializeField] RewiredControlHintManager.HintInfo whipRange;
	[SerializeField] RewiredControlHintManager.HintInfo whipPull;
	[SerializeField] RewiredControlHintManager.HintInfo extraInfo;

    PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    /// <summary>
    /// Created once in Awake, so every subscribe, unsubscribe and timer call uses the same delegate
    /// instances instead of a new one each time.
    /// </summary>
    Action onWhipWiffAction, onWhipConnectedAction, onWhipReleasedAction, onWhipPullAction, waitForWhipAction, whipExtraHintsAction, shutdownAction;
	int _wiffCount;

    void Awake()
    {
        onWhipWiffAction = OnWhipWiff;
        onWhipConnectedAction = OnWhipConnected;
        onWhipReleasedAction = OnWhipReleased;
        onWhipPullAction = OnWhipPull;
        waitForWhipAction = WaitForWhip;
        whipExtraHintsAction = WhipExtraHints;
        shutdownAction = Shutdown;
    }

	#region HintManager.IHintDisplay

	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.WHIP; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode) return false;
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP)) return false;

		_initialized = true;

		TimerManager.AddTimer(30f, shutdownAction);

		_wiffCount = 0;
		WaitForWhip();
		PlayerToolWhip.OnWhipWiff += onWhipWiffAction;

		return true;
	}

	#endregion

	void WaitForWhip()
	{
		// Remove then add, so coming back here after a release or the range hint leaves a single
		// subscription.
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		PlayerToolWhip.OnWhipConnected += onWhipConnectedAction;
		ShowControlHint(aimAndWhip);
	}

	void OnWhipWiff()
	{
		++_wiffCount;
		// After three misses the range hint shows for 2 seconds and then the aim hint returns.
		// Resetting to -2 means five more misses (-1, 0, 1, 2, 3) are needed before it shows
		// again.
		if (_wiffCount > 2)
		{
			ShowControlHint(whipRange);
			TimerManager.AddTimer(2f, waitForWhipAction);
			_wiffCount = -2;
		}
	}

	void OnWhipConnected()
	{
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		// Cancels a pending return to the aim hint so it cannot cover the pull hint.
		TimerManager.RemoveTimer(waitForWhipAction);
		PlayerToolWhip.OnWhipReleased += onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull += onWhipPullAction;
		ShowControlHint(whipPull);
	}

	void OnWhipReleased()
	{
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		WaitForWhip();
	}

	void OnWhipPull()
	{
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
		TimerManager.AddTimer(1f, whipExtraHintsAction);
	}

	void WhipExtraHints()
	{
		ShowControlHint(extraInfo);
		// Replaces the 30 second limit with 2 seconds, so the extra hint stays up that long before
		// Shutdown.
		TimerManager.RemoveTimer(whipExtraHintsAction);
		TimerManager.RemoveTimer(shutdownAction);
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
            PlayerToolWhip.OnWhipWiff -= onWhipWiffAction;
            PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
            PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
            PlayerToolWhip.OnWhipPull -= onWhipPullAction;
            TimerManager.RemoveTimer(waitForWhipAction);
            TimerManager.RemoveTimer(whipExtraHintsAction);
            TimerManager.RemoveTimer(shutdownAction);
        }
    }
}
