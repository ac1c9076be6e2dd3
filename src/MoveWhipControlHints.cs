/*
 * Teaches the whip in motion mode once it is unlocked and a melee tool exists, following the tool
 * through equip, enable, connect and pull. Each step subscribes only to the events that lead out
 * of it and drops them on leaving, so the right-hand hint matches the current step. A pull clears
 * the hint, shows extra info after 1 second, and replaces the 30-second overall timeout with a
 * 2-second one.
 */
using System;

using UnityEngine;

public class MoveWhipControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsMove.MoveHint whipNotEquipped;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdToEnableWhip;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdAndSwingToToss;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint whipPull;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint extraInfo;

	/// <summary>
	/// Handlers are cached in Awake so subscriptions and timers reuse one delegate each instead of
	/// allocating a new one on every call.
	/// </summary>
	private Action<PlayerHandTool> onStopToolAction;

	private Action<PlayerHandTool> onStartToolAction;

	private Action onWhipEnabledAction;

	private Action onWhipDisabledAction;

	private Action onWhipConnectedAction;

	private Action onWhipReleasedAction;

	private Action onWhipPullAction;

	private Action whipExtraHintsAction;

	private Action shutdownAction;

	/// <summary>
	/// Read through the singleton each time; ShowHint refuses to start when it is null.
	/// </summary>
	private PlayerToolMelee melee => PlayerToolMelee.instance;

	private void Awake()
	{
		onStopToolAction = OnStopTool;
		onStartToolAction = OnStartTool;
		onWhipEnabledAction = OnWhipEnabled;
		onWhipDisabledAction = OnWhipDisabled;
		onWhipConnectedAction = OnWhipConnected;
		onWhipReleasedAction = OnWhipReleased;
		onWhipPullAction = OnWhipPull;
		whipExtraHintsAction = WhipExtraHints;
		shutdownAction = Shutdown;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.WHIP;

	bool HintManager.IHintDisplay.ShowHint()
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
		// The overall timeout stops the hint after 30 seconds whatever step the player is on,
		// unless a pull shortens it.
		TimerManager.AddTimer(30f, shutdownAction);
		// An active melee object counts as equipped; otherwise the hint waits for the tool to
		// start.
		if (melee.gameObject.activeInHierarchy)
		{
			melee.OnStopTool += onStopToolAction;
			OnMeleeEquipped();
		}
		else
		{
			melee.OnStartTool += onStartToolAction;
			OnMeleeUnequipped();
		}
		return true;
	}

	private void OnStartTool(PlayerHandTool pht)
	{
		// Swaps the equip listener for the unequip listener, so only one of the two is active at a
		// time.
		melee.OnStartTool -= onStartToolAction;
		melee.OnStopTool += onStopToolAction;
		OnMeleeEquipped();
	}

	private void OnStopTool(PlayerHandTool pht)
	{
		// Unequipping drops every whip listener that any later step may have added and returns to
		// the not-equipped hint.
		melee.OnStartTool += onStartToolAction;
		melee.OnStopTool -= onStopToolAction;
		PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
		PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		OnMeleeUnequipped();
	}

	private void OnMeleeUnequipped()
	{
		ShowControlHintRight(whipNotEquipped);
	}

	private void OnMeleeEquipped()
	{
		// In the hold-to-enable step, enabling is the only whip event listened for.
		PlayerToolWhip.OnWhipEnabled += onWhipEnabledAction;
		ShowControlHintRight(holdToEnableWhip);
	}

	private void OnWhipEnabled()
	{
		PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
		// From the enabled step, disabling goes back to hold-to-enable and connecting moves on to
		// the pull hint.
		PlayerToolWhip.OnWhipDisabled += onWhipDisabledAction;
		PlayerToolWhip.OnWhipConnected += onWhipConnectedAction;
		ShowControlHintRight(holdAndSwingToToss);
	}

	private void OnWhipDisabled()
	{
		PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		OnMeleeEquipped();
	}

	private void OnWhipConnected()
	{
		PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
		PlayerToolWhip.OnWhipReleased += onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull += onWhipPullAction;
		ShowControlHintRight(whipPull);
	}

	private void OnWhipReleased()
	{
		// Release returns to the enabled step. OnWhipEnabled re-adds the disable listener, which
		// is still subscribed from before, so removing it here avoids a second copy.
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
		OnWhipEnabled();
	}

	private void OnWhipPull()
	{
		// A pull completes the tutorial. The remaining tool and whip listeners are dropped so
		// later actions cannot change the hint, and extra info follows 1 second later.
		melee.OnStopTool -= onStopToolAction;
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		TimerManager.AddTimer(1f, whipExtraHintsAction);
	}

	private void WhipExtraHints()
	{
		ShowControlHintRight(extraInfo);
		// After a pull 10 seconds into the 30-second timeout, extra info appears at 11 seconds and
		// Shutdown runs at 13 instead of 30.
		TimerManager.RemoveTimer(whipExtraHintsAction);
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(2f, shutdownAction);
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			moveHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			// Every listener is removed whatever step was reached, along with both timers.
			melee.OnStartTool -= onStartToolAction;
			melee.OnStopTool -= onStopToolAction;
			PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
			PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
			PlayerToolWhip.OnWhipPull -= onWhipPullAction;
			PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
			PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
			TimerManager.RemoveTimer(whipExtraHintsAction);
			TimerManager.RemoveTimer(shutdownAction);
		}
	}
}
