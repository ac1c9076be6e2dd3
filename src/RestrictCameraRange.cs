using UnityEngine;

/// <summary>
/// Sets the far clip of all cameras to range while enabled and to resetRange when disabled
/// </summary>
public class RestrictCameraRange : MonoBehaviour
{
	[SerializeField]
	protected float range;
	[SerializeField]
	protected float resetRange;
	
	protected void OnEnable()
	{
		// Every enable overwrites the far clip; overlapping instances are not stacked, the last
		// one enabled or disabled wins.
		VRModeManager.instance.SetAllCameraFarClip(range);
	}

	protected void OnDisable()
	{
		VRModeManager.instance.SetAllCameraFarClip(resetRange);
	}
}
