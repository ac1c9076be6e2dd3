/*
 * Keeps the object parented under VRParent in VR mode and under NonVRParent otherwise, applying
 * this at Start and on each active config change.
 */
using UnityEngine;
using ExtensionMethods;

public class VRModeReparent : MonoBehaviour
{
	[SerializeField] protected Transform VRParent;
	[SerializeField] protected Transform NonVRParent;

	private bool initialized;

	// Use this for initialization
	protected void Start()
	{
		initialized = true;
		VRModeManager.instance.OnActiveConfigChanged += OnActiveConfigChanged;
		UpdateParent();
	}

	protected void OnDestroy()
	{
		// Unsubscribes only if Start has run and subscribed.
		if (initialized)
			VRModeManager.instance.OnActiveConfigChanged -= OnActiveConfigChanged;
	}

	private void OnActiveConfigChanged(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig)
	{
		UpdateParent();
	}

	private void UpdateParent()
	{
		if (VRModeManager.instance.isVR)
		{
			if (transform.parent != VRParent)
				transform.SetParent(VRParent, false);
		}
		else
		{
			if (transform.parent != NonVRParent)
				transform.SetParent(NonVRParent, false);
		}
	}
}
