/*
 * Drives a two-step slide-locomotion hint in VR motion and FPS mode: a start hint, then an aim
 * hint after a 5f timer, then Shutdown after another 5f timer. SetControlHintState is the single
 * place hints are shown or hidden. It puts the swapped variants on the left controller and the
 * normal ones on the right, following the VR_SWAP_POINTER_AND_LOCOMOTION_HANDS option.
 * OnOptionChanged re-applies the current state when that option changes. It answers to the same
 * TELEPORT hint id as the teleport hints, but only in FPS mode.
 */
using UnityEngine;

public class OculusSlideControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	private enum HintState
	{
		NONE,
		START,
		AIM
	}

	[SerializeField]
	private OculusControlHintManager.HintInfo startSlide;

	[SerializeField]
	private OculusControlHintManager.HintInfo aimSlide;

	[SerializeField]
	private OculusControlHintManager.HintInfo startSlideSwapped;

	[SerializeField]
	private OculusControlHintManager.HintInfo aimSlideSwapped;

	private HintState currentState;

	/// <summary>
	/// Hand layout the current hint was shown with; compared against the requested layout to decide
	/// whether both controllers must be cleared.
	/// </summary>
	private bool swappedHands;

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
		// On a layout change, hide both sides first so the hint on the previously used controller
		// does not linger; NONE hides both anyway.
		if (newState != HintState.NONE && swappedHands != swapHands)
		{
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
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

	private void OnSlideForward()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		// Keeps the current layout, since layout changes arrive only through OnOptionChanged.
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
			// NONE with an unswapped layout hides everything and resets swappedHands for the next
			// ShowHint.
			SetControlHintState(HintState.NONE, swapHands: false);
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			Options.OnOptionChanged -= OnOptionChanged;
			TimerManager.RemoveTimer(OnSlideForward);
			TimerManager.RemoveTimer(OnAimSlideEnd);
		}
	}
}
