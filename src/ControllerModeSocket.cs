/*
 * Applies the socket at Start and again whenever the VR controller mode changes to one sharing a
 * flag bit with the configured mode, unsubscribing on destroy.
 */
using UnityEngine;

public class ControllerModeSocket : SocketPreprocessed
{
	[SerializeField]
	protected VRModeManager.ControllerModes mode;

	protected void Start()
	{
		OnControllerModeChanged(VRModeManager.instance.controllerMode);
		VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;
	}

	protected void OnDestroy()
	{
		if (VRModeManager.instance != null)
			VRModeManager.instance.OnControllerModeChanged -= OnControllerModeChanged;
	}

	protected void OnControllerModeChanged(VRModeManager.ControllerModes newMode)
	{
		if ((newMode & mode) != 0)
		{
			ApplySocket();
		}
	}
}
