/*
 * Shows a gamepad rotate-in-place prompt in teleport mode, and ends it after five rotations or 5f
 * after the first rotation, whichever comes first.
 */
using UnityEngine;

public class RewiredRotateInPlaceControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.ROTATEINPLACE;

    bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode || !VRModeManager.instance.TeleportMode)
		{
			return false;
		}
		_initialized = true;
		ShowControlHint(rotateInPlace);
		PlayerTeleport.OnTeleportRotateInPlace += OnTeleportRotateInPlace;
		// Reset on every show so that an earlier session's count does not carry over.
		_turnCount = 0u;
		return true;
	}

	private void OnTeleportRotateInPlace()
	{
		if (_turnCount == 0u)
		{
			// Only the first rotation starts the timer, so later turns do not extend the 5f
			// window.
			TimerManager.AddTimer(5f, Shutdown);
		}
		_turnCount += 1u;
		if (_turnCount >= 5u)
		{
			Shutdown();
		}
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			// Clearing here means both the time-out and the fifth turn clear the hint as well as
			// stopping it.
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportRotateInPlace -= OnTeleportRotateInPlace;
			TimerManager.RemoveTimer(Shutdown);
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo rotateInPlace;

	private uint _turnCount;
}
