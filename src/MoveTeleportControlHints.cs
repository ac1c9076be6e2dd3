/*
 * Runs the teleport tutorial in motion teleport mode as a state machine fed by PlayerTeleport
 * events. START shows until aiming begins, ROTATE shows while aiming, RELEASE follows 5 seconds of
 * aiming, and ending the aim returns to START. The first teleport move finishes the tutorial. Each
 * state shows on the right hand, or as its swapped variant on the left when the hand-swap option
 * is 1, and option changes redraw the current state.
 */
using UnityEngine;

public class MoveTeleportControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	private enum HintState
	{
		NONE = 0,
		START = 1,
		ROTATE = 2,
		RELEASE = 3
	}

	[SerializeField]
	private ControllerControlHintsMove.MoveHint startTeleport;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint rotateTeleport;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint releaseTeleport;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint startTeleportSwapped;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint rotateTeleportSwapped;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint releaseTeleportSwapped;

	private HintState currentState;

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
		// Suppose START shows on the right and the swap option is turned on: the right hint is
		// hidden here before the left variant appears.
		if (newState != 0 && swappedHands != swapHands)
		{
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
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
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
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
		// Aiming for 5 seconds without letting go switches the hint to RELEASE through OnAimTimer.
		TimerManager.AddTimer(5f, OnAimTimer);
	}

	private void OnAimTimer()
	{
		SetControlHintState(HintState.RELEASE, swappedHands);
	}

	private void OnTeleportAimEnd()
	{
		SetControlHintState(HintState.START, swappedHands);
		// Removing the timer stops an aim that ends before 5 seconds from flipping the hint to
		// RELEASE afterward.
		TimerManager.RemoveTimer(OnAimTimer);
	}

	private void OnTeleportMovement()
	{
		// A completed teleport move ends the tutorial, so the hint is cleared with HintManager
		// before teardown.
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			// NONE hides both hands and sets swappedHands back to false.
			SetControlHintState(HintState.NONE, swapHands: false);
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportAim -= OnTeleportAim;
			PlayerTeleport.OnTeleportAimEnd -= OnTeleportAimEnd;
			PlayerTeleport.OnTeleportMovement -= OnTeleportMovement;
			Options.OnOptionChanged -= OnOptionChanged;
			// The aim timer is removed too, so a shutdown during aiming leaves no pending switch
			// to RELEASE.
			TimerManager.RemoveTimer(OnAimTimer);
		}
	}
}
