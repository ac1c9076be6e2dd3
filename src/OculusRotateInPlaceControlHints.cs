/*
 * Shows a rotate-in-place hint on the right controller in VR motion mode and counts the player's
 * rotate-in-place teleports. The first rotation starts a 5f timer to Shutdown and a fifth rotation
 * shuts down at once, whichever comes first; Shutdown is guarded by _initialized, so the later
 * trigger does nothing.
 */
using UnityEngine;

public class OculusRotateInPlaceControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private OculusControlHintManager.HintInfo rotateInPlace;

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
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportRotateInPlace -= OnTeleportRotateInPlace;
			TimerManager.RemoveTimer(Shutdown);
		}
	}
}
