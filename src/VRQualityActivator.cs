/*
 * Shows the object only when the VR state matches activeForVR, applying this at Start and on each
 * quality change whose first argument is false.
 */
using UnityEngine;
using ExtensionMethods;

public class VRQualityActivator : MonoBehaviour
{
	[SerializeField] protected bool activeForVR;

	// Use this for initialization
	protected void Start()
	{
		VRModeManager.instance.OnQualityChange += OnQualityChange;
		OnQualityChange(false, VRModeManager.instance.isVR);
	}

	protected void OnQualityChange(bool before, bool vr)
	{
		if (!before)
			gameObject.SetActive(vr == activeForVR);
	}

	protected void OnDestroy()
	{
		if (VRModeManager.instance != null)
			VRModeManager.instance.OnQualityChange -= OnQualityChange;
	}
	
}
