/*
 * Shows the rotate-in-place hint in gamepad teleport mode and counts rotate events. The first
 * rotation starts a 5-second timer to Shutdown, and the fifth rotation ends the hint at once. Here
 * Shutdown itself also clears the hint, so both endings clear it.
 */
using UnityEngine;

public class DS4RotateInPlaceControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo rotateInPlace;

	private uint _turnCount;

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
		// The counter is reset on every show, so counts from an earlier showing do not carry over.
		_turnCount = 0u;
		return true;
	}

	private void OnTeleportRotateInPlace()
	{
		// Only the first rotation (count 0) starts the timer. The count then reaches 5 on the
		// fifth rotation, which calls Shutdown, and Shutdown removes the timer.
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
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportRotateInPlace -= OnTeleportRotateInPlace;
			TimerManager.RemoveTimer(Shutdown);
		}
	}
}
