/*
 * Shows a right-hand rotate-to-choose hint for conversation choices, then swaps it for a
 * press-to-select hint after 5 seconds.
 */
using UnityEngine;
using System;

public class OculusConversationControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get { return HintManager.Hints.CONVOPICK; }
	}

	[SerializeField]
	private OculusControlHintManager.HintInfo rotateToChoose;
	[SerializeField]
	private OculusControlHintManager.HintInfo pressToSelect;

	private Action OnRotateTimerAction;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
		{
			return false;
		}

		_initialized = true;

		ShowControlHintRight(rotateToChoose);

		// Uses the delegate cached in Awake, the same one Shutdown passes to RemoveTimer.
		TimerManager.AddTimer(5f, OnRotateTimerAction);

		return true;
	}

	private void Awake()
	{
		OnRotateTimerAction = OnRotateTimer;
	}

	private void OnRotateTimer()
	{
		ShowControlHintRight(pressToSelect);
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			// Unlike the other exits, shutting down here both stops and clears the hint.
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			TimerManager.RemoveTimer(OnRotateTimerAction);
		}
	}
}
