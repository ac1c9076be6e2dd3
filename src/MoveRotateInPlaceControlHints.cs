/*
 * Shows the rotate-in-place hint on the right hand in motion mode and counts PlayerTeleport
 * rotate-in-place events. The hint ends 5 seconds after the first turn, or at the fifth turn if
 * that comes sooner.
 */
using UnityEngine;

public class MoveRotateInPlaceControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsMove.MoveHint rotateInPlace;

	private uint _turnCount;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.ROTATEINPLACE;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
		{
			return false;
		}
		_initialized = true;
		ShowControlHintRight(rotateInPlace);
		PlayerTeleport.OnTeleportRotateInPlace += OnTeleportRotateInPlace;
		_turnCount = 0u;
		return true;
	}

	private void OnTeleportRotateInPlace()
	{
		// Only the first turn starts the 5-second timer. Five turns at 1, 2, 3, 4 and 4.5 seconds
		// end the hint at once, and Shutdown removes the pending timer.
		if (_turnCount == 0)
		{
			TimerManager.AddTimer(5f, Shutdown);
		}
		_turnCount++;
		if (_turnCount >= 5)
		{
			Shutdown();
		}
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			moveHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportRotateInPlace -= OnTeleportRotateInPlace;
			TimerManager.RemoveTimer(Shutdown);
		}
	}
}
