/*
 * Teaches sliding locomotion in motion FPS mode in two timed steps: a start hint for 5 seconds,
 * then an aim hint for 5 seconds, then Shutdown. Each step shows on the right hand, or as its
 * swapped variant on the left when the hand-swap option is set. Changing that option redraws the
 * current step.
 */
using UnityEngine;

public class MoveSlideControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	private enum HintState
	{
		NONE = 0,
		START = 1,
		AIM = 2
	}

	[SerializeField]
	private ControllerControlHintsMove.MoveHint startSlide;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint aimSlide;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint startSlideSwapped;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint aimSlideSwapped;

	private HintState currentState;

	private bool swappedHands;

	/// <summary>
	/// Only an option value of 1 counts as swapped; any other value uses the right-hand hints.
	/// </summary>
	private bool UseSwappedHands => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.TELEPORT;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode || !VRModeManager.instance.FPSMode)
		{
			return false;
		}
		_initialized = true;
		SetControlHintState(HintState.START, UseSwappedHands);
		TimerManager.AddTimer(5f, OnSlideForward);
		Options.OnOptionChanged += OnOptionChanged;
		return true;
	}

	private void SetControlHintState(HintState newState, bool swapHands)
	{
		// Both hands are cleared only when the hand setting flips for a visible step, so the old
		// hand keeps no stale hint. NONE clears both below anyway.
		if (newState != 0 && swappedHands != swapHands)
		{
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
		}
		if (newState == HintState.START)
		{
			if (swapHands)
			{
				ShowControlHintLeft(startSlideSwapped);
			}
			else
			{
				ShowControlHintRight(startSlide);
			}
		}
		else if (newState == HintState.AIM)
		{
			if (swapHands)
			{
				ShowControlHintLeft(aimSlideSwapped);
			}
			else
			{
				ShowControlHintRight(aimSlide);
			}
		}
		else
		{
			HideLastShowObjects();
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
		}
		// Stored so OnOptionChanged can redraw the same step on the other hand.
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

	private void OnSlideForward()
	{
		// The hint is cleared with HintManager once the start step has run its 5 seconds, before
		// the aim step begins.
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		SetControlHintState(HintState.AIM, swappedHands);
		TimerManager.AddTimer(5f, OnAimSlideEnd);
	}

	private void OnAimSlideEnd()
	{
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			// NONE hides both hands and resets swappedHands to false for the next run.
			SetControlHintState(HintState.NONE, swapHands: false);
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			Options.OnOptionChanged -= OnOptionChanged;
			TimerManager.RemoveTimer(OnSlideForward);
			TimerManager.RemoveTimer(OnAimSlideEnd);
		}
	}
}
