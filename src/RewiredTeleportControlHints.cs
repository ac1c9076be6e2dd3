/*
 * Guides a gamepad player in teleport mode to start a teleport, rotate while aiming, then release,
 * and ends once the player actually moves. The hint changes are driven by the PlayerTeleport aim,
 * aim-end and movement events, which ShowHint subscribes and Shutdown removes.
 */
using UnityEngine;

public class RewiredTeleportControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField] RewiredControlHintManager.HintInfo startTeleport;
    [SerializeField] RewiredControlHintManager.HintInfo rotateTeleport;
    [SerializeField] RewiredControlHintManager.HintInfo releaseTeleport;

	#region HintManager.IHintDisplay

	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.TELEPORT; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode || !VRModeManager.instance.TeleportMode) return false;

		_initialized = true;
		ShowControlHint(startTeleport);
		PlayerTeleport.OnTeleportAim += OnTeleportAim;
		PlayerTeleport.OnTeleportAimEnd += OnTeleportAimEnd;
        PlayerTeleport.OnTeleportMovement += OnTeleportMovement;
		return true;
	}

	#endregion

	void OnTeleportAim()
	{
		ShowControlHint(rotateTeleport);
		// If the player is still aiming after 5 seconds, the release hint replaces the rotate
		// hint.
		TimerManager.AddTimer(5f, OnAimTimer);
	}

	void OnAimTimer()
	{
		ShowControlHint(releaseTeleport);
	}

	void OnTeleportAimEnd()
	{
		ShowControlHint(startTeleport);
		// Ending the aim cancels that pending release hint so it cannot appear over the start
		// hint.
		TimerManager.RemoveTimer(OnAimTimer);
	}

	void OnTeleportMovement()
	{
		hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
		Shutdown();
	}

	protected override void Shutdown()
    {
		if (_initialized)
		{
			_initialized = false;
			controlHintManager.HideControlHint();
			HintManager.StopHint((this as HintManager.IHintDisplay).hint);
			PlayerTeleport.OnTeleportAim -= OnTeleportAim;
			PlayerTeleport.OnTeleportAimEnd -= OnTeleportAimEnd;
			PlayerTeleport.OnTeleportMovement -= OnTeleportMovement;
			TimerManager.RemoveTimer(OnAimTimer);
		}
	}
}
