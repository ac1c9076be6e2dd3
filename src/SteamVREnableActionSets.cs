using System;
using UnityEngine;
using Rewired;
using Valve.VR;

#if DEBUG
using Debug = UnityEngine.Debug;
#else
using Debug = DebugStripped;
#endif

public class SteamVREnableActionSets : MonoBehaviour
{

	//-------------------------------------------------
	// Action Sets
	//-------------------------------------------------
	[SteamVR_DefaultActionSet("default")]
	public SteamVR_ActionSet rightHandMovementSet= null;

	[SteamVR_DefaultActionSet("default")]
	public SteamVR_ActionSet leftHandMovementSet = null;

	private void Awake()
	{
		Options.OnOptionChanged += Options_OnOptionChanged;
	}

	private void OnDestroy()
	{
		Options.OnOptionChanged -= Options_OnOptionChanged;
	}

	private void OnEnable()
	{
		UpdateActionSets();
	}

	private void Options_OnOptionChanged(Options.AllOptions obj)
	{
		if (obj == Options.AllOptions.COUNT ||
			obj == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
			UpdateActionSets();
	}


	private void UpdateActionSets()
    {
		if (!VRModeManager.instance.IsSteamVR)
			return;

		if (Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 0)
		{
			leftHandMovementSet.Deactivate();
			rightHandMovementSet.ActivatePrimary();
		}
		else
		{
			rightHandMovementSet.Deactivate();
			leftHandMovementSet.ActivatePrimary();
		}
	}

}
