/*
 * Runs a gamepad whip tutorial once the whip is unlocked. It starts with an aim-and-whip hint;
 * repeated misses flash a range hint, then return to aiming. A connection shows the pull hint, and
 * releasing without pulling goes back to aiming. Pulling clears the hint, shows extra info after 1
 * second, and ends 2 seconds later. A 30-second timer caps the whole sequence. The delegates are
 * cached in Awake so the same instances are used for every subscribe, unsubscribe, AddTimer and
 * RemoveTimer.
 */
using UnityEngine;

public class DS4WhipControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo aimAndWhip;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo whipRange;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo whipPull;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo extraInfo;

	private System.Action onWhipWiffAction;

	private System.Action onWhipConnectedAction;

	private System.Action onWhipReleasedAction;

	private System.Action onWhipPullAction;

	private System.Action waitForWhipAction;

	private System.Action whipExtraHintsAction;

	private System.Action shutdownAction;

	private int _wiffCount;

	private PlayerToolMelee melee => PlayerToolMelee.instance;

	private void Awake()
	{
		onWhipWiffAction = OnWhipWiff;
		onWhipConnectedAction = OnWhipConnected;
		onWhipReleasedAction = OnWhipReleased;
		onWhipPullAction = OnWhipPull;
		waitForWhipAction = WaitForWhip;
		whipExtraHintsAction = WhipExtraHints;
		shutdownAction = Shutdown;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.WHIP;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP))
		{
			return false;
		}
		_initialized = true;
		// Overall 30-second limit; WhipExtraHints replaces it with a 2-second one.
		TimerManager.AddTimer(30f, shutdownAction);
		_wiffCount = 0;
		WaitForWhip();
		PlayerToolWhip.OnWhipWiff += onWhipWiffAction;
		return true;
	}

	private void WaitForWhip()
	{
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		PlayerToolWhip.OnWhipConnected += onWhipConnectedAction;
		ShowControlHint(aimAndWhip);
	}

	private void OnWhipWiff()
	{
		_wiffCount++;
		// Misses 1 and 2 do nothing, and the third shows the range hint. The reset to -2 means
		// five more misses (-1, 0, 1, 2, 3) are needed before the range hint shows again.
		if (_wiffCount > 2)
		{
			ShowControlHint(whipRange);
			// WaitForWhip subscribes to OnWhipConnected again, removing any earlier subscription
			// first so the handler runs once.
			TimerManager.AddTimer(2f, waitForWhipAction);
			_wiffCount = -2;
		}
	}

	private void OnWhipConnected()
	{
		// The pending return to the aim hint is cancelled so it cannot overwrite the pull hint.
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		TimerManager.RemoveTimer(waitForWhipAction);
		PlayerToolWhip.OnWhipReleased += onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull += onWhipPullAction;
		ShowControlHint(whipPull);
	}

	private void OnWhipReleased()
	{
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		// WaitForWhip re-subscribes to OnWhipConnected and shows the aim hint again.
		WaitForWhip();
	}

	private void OnWhipPull()
	{
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		TimerManager.AddTimer(1f, whipExtraHintsAction);
	}

	private void WhipExtraHints()
	{
		ShowControlHint(extraInfo);
		TimerManager.RemoveTimer(whipExtraHintsAction);
		// The 30-second cap is swapped for a 2-second one, so the extra info stays on screen for 2
		// seconds.
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(2f, shutdownAction);
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			// Unity's object test skips hiding when the hint manager is missing or destroyed.
			if (DS4HintManager)
			{
				DS4HintManager.HideControlHint();
			}
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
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
