/*
 * Teaches teleporting in gamepad teleport mode. A start hint is shown first. Aiming switches to a
 * rotate hint, and after 5 seconds of aiming a release hint appears. Ending the aim without moving
 * returns to the start hint. An actual teleport movement clears the hint and runs Shutdown, which
 * unsubscribes all three events.
 */
using UnityEngine;

public class DS4TeleportControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo startTeleport;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo rotateTeleport;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo releaseTeleport;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.TELEPORT;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode || !VRModeManager.instance.TeleportMode)
		{
			return false;
		}
		_initialized = true;
		ShowControlHint(startTeleport);
		PlayerTeleport.OnTeleportAim += OnTeleportAim;
		PlayerTeleport.OnTeleportAimEnd += OnTeleportAimEnd;
		PlayerTeleport.OnTeleportMovement += OnTeleportMovement;
		return true;
	}

	private void OnTeleportAim()
	{
		ShowControlHint(rotateTeleport);
		// If the aim ends before 5 seconds, OnTeleportAimEnd removes this timer so the release
		// hint never appears after aiming has stopped.
		TimerManager.AddTimer(5f, OnAimTimer);
	}

	private void OnAimTimer()
	{
		ShowControlHint(releaseTeleport);
	}

	private void OnTeleportAimEnd()
	{
		ShowControlHint(startTeleport);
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
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerTeleport.OnTeleportAim -= OnTeleportAim;
			PlayerTeleport.OnTeleportAimEnd -= OnTeleportAimEnd;
			PlayerTeleport.OnTeleportMovement -= OnTeleportMovement;
			// Cancels a pending aim timer so the release hint cannot show after shutdown.
			TimerManager.RemoveTimer(OnAimTimer);
		}
	}
}
