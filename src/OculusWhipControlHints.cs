/*
 * Steps the player through the whip in VR motion mode, once it is unlocked and
 * PlayerToolMelee.instance exists: equip the melee tool, enable the whip, connect and toss, then
 * pull. Each handler unsubscribes the events of the step it leaves and subscribes those of the
 * next, so mostly only the current step's events stay hooked. Unequipping drops back to the
 * not-equipped hint, and disabling or releasing the whip steps back one stage. A 30f timer bounds
 * the whole hint, and a pull replaces it with a 2f timer after extraInfo is shown.
 */
using UnityEngine;

public class OculusWhipControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private OculusControlHintManager.HintInfo whipNotEquipped;

	[SerializeField]
	private OculusControlHintManager.HintInfo holdToEnableWhip;

	[SerializeField]
	private OculusControlHintManager.HintInfo holdAndSwingToToss;

	[SerializeField]
	private OculusControlHintManager.HintInfo whipPull;

	[SerializeField]
	private OculusControlHintManager.HintInfo extraInfo;

	/// <summary>
	/// Delegates are cached in Awake so every += and -= uses one instance per handler instead of
	/// creating a new delegate on each call.
	/// </summary>
	private System.Action<PlayerHandTool> onStopToolAction;

	private System.Action<PlayerHandTool> onStartToolAction;

	private System.Action onWhipEnabledAction;

	private System.Action onWhipDisabledAction;

	private System.Action onWhipConnectedAction;

	private System.Action onWhipReleasedAction;

	private System.Action onWhipPullAction;

	private System.Action whipExtraHintsAction;

	private System.Action shutdownAction;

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
		// Overall time limit; WhipExtraHints replaces it with a shorter one after a pull.
		TimerManager.AddTimer(30f, shutdownAction);
		// An active melee object counts as equipped, so wait for it to stop; otherwise wait for it
		// to start.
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
		melee.OnStartTool -= onStartToolAction;
		// Now equipped, so listen for unequipping instead of equipping.
		melee.OnStopTool += onStopToolAction;
		OnMeleeEquipped();
	}

	private void OnStopTool(PlayerHandTool pht)
	{
		melee.OnStartTool += onStartToolAction;
		melee.OnStopTool -= onStopToolAction;
		// Unequipping mid-sequence drops all whip listeners, so the next equip restarts from
		// holdToEnableWhip.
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
		PlayerToolWhip.OnWhipEnabled += onWhipEnabledAction;
		ShowControlHintRight(holdToEnableWhip);
	}

	private void OnWhipEnabled()
	{
		PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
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
		PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
		PlayerToolWhip.OnWhipPull -= onWhipPullAction;
		PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
		// OnWhipDisabled is removed here because OnWhipEnabled adds it again, keeping a single
		// subscription; the -= of OnWhipEnabled inside that call has nothing to remove at this
		// point.
		OnWhipEnabled();
	}

	private void OnWhipPull()
	{
		// A pull completes the sequence: stop following unequips and whip events, then show
		// extraInfo after the 1f timer.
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
		TimerManager.RemoveTimer(whipExtraHintsAction);
		// Drop the 30f limit and restart the countdown at 2f, so extraInfo stays up only briefly
		// before Shutdown.
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(2f, shutdownAction);
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			// Also removes handlers that may never have been added; removing a delegate that is
			// not subscribed leaves the event unchanged.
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
