/*
 * Walks the player through the teleport controls in VR motion and teleport mode. It shows a start
 * hint, a rotate hint while aiming, a release hint once aiming has outlasted a 5f timer, and the
 * start hint again if aiming ends. The first actual teleport movement clears the hint and shuts
 * down. SetControlHintState shows swapped variants on the left controller and normal ones on the
 * right, following VR_SWAP_POINTER_AND_LOCOMOTION_HANDS, and a change of that option re-applies
 * the current state with the new layout.
 */
using UnityEngine;

public class OculusTeleportControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	private enum HintState
	{
		NONE,
		START,
		ROTATE,
		RELEASE
	}

	[SerializeField]
	private OculusControlHintManager.HintInfo startTeleport;

	[SerializeField]
	private OculusControlHintManager.HintInfo rotateTeleport;

	[SerializeField]
	private OculusControlHintManager.HintInfo releaseTeleport;

	[SerializeField]
	private OculusControlHintManager.HintInfo startTeleportSwapped;

	[SerializeField]
	private OculusControlHintManager.HintInfo rotateTeleportSwapped;

	[SerializeField]
	private OculusControlHintManager.HintInfo releaseTeleportSwapped;

	private HintState currentState;

	/// <summary>
	/// Layout the current hint uses; compared with the requested one to decide whether both
	/// controllers need hiding.
	/// </summary>
	private bool swappedHands;

	private bool UseSwappedHands => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.TELEPORT;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode || !VRModeManager.instance.TeleportMode)
		{
			return false;
		}
		_initialized = true;
		SetControlHintState(HintState.START, UseSwappedHands);
		PlayerTeleport.OnTeleportAim += OnTeleportAim;
		PlayerTeleport.OnTeleportAimEnd += OnTeleportAimEnd;
		PlayerTeleport.OnTeleportMovement += OnTeleportMovement;
		Options.OnOptionChanged += OnOptionChanged;
		return true;
	}

	private void SetControlHintState(HintState newState, bool swapHands)
	{
		// A layout change hides both controllers first so the old side's hint is not left showing.
		if (newState != HintState.NONE && swappedHands != swapHands)
		{
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
		}
		if (newState == HintState.START)
		{
			if (swapHands)
			{
				ShowControlHintLeft(startTeleportSwapped);
			}
			else
			{
				ShowControlHintRight(startTeleport);
			}
		}
		else if (newState == HintState.ROTATE)
		{
			if (swapHands)
			{
				ShowControlHintLeft(rotateTeleportSwapped);
			}
			else
			{
				ShowControlHintRight(rotateTeleport);
			}
		}
		else if (newState == HintState.RELEASE)
		{
			if (swapHands)
			{
				ShowControlHintLeft(releaseTeleportSwapped);
			}
			else
			{
				ShowControlHintRight(releaseTeleport);
			}
		}
		else
		{
			HideLastShowObjects();
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
		}
		currentState = newState;
		swappedHands = swapHands;
	}

	private void OnOptionChanged(Options.AllOptions option)
	{
		if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
		{
			SetControlHintState(currentState, UseSwappedHands);
		}
	}

	private void OnTeleportAim()
	{
		SetControlHintState(HintState.ROTATE, swappedHands);
		// Starts the timer that turns the rotate hint into the release hint; OnTeleportAimEnd
		// removes it if aiming stops first.
		TimerManager.AddTimer(5f, OnAimTimer);
	}

	private void OnAimTimer()
	{
		SetControlHintState(HintState.RELEASE, swappedHands);
	}

	private void OnTeleportAimEnd()
	{
		SetControlHintState(HintState.START, swappedHands);
		// Removing the timer stops a late release hint from replacing the start hint after aiming
		// was cancelled.
		TimerManager.RemoveTimer(OnAimTimer);
	}

	private void OnTeleportMovement()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			// NONE with an unswapped layout hides both controllers and resets swappedHands for the
			// next ShowHint.
			SetControlHintState(HintState.NONE, swapHands: false);
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportAim -= OnTeleportAim;
			PlayerTeleport.OnTeleportAimEnd -= OnTeleportAimEnd;
			PlayerTeleport.OnTeleportMovement -= OnTeleportMovement;
			Options.OnOptionChanged -= OnOptionChanged;
			TimerManager.RemoveTimer(OnAimTimer);
		}
	}
}
