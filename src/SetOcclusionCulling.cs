using UnityEngine;

public class SetOcclusionCulling : MonoBehaviour, IExec
{
	[SerializeField]
	bool cullingValue;

	/// <summary>
	/// A manual setting takes priority, so any pending scene-based check is cancelled and cannot
	/// overwrite it later.
	/// </summary>
	void IExec.Execute ()
	{
		VRModeManager.instance.UseOcclusionCulling = cullingValue;

		// If we manually set culling, then this overrides the scene-check, so remove the scene check
		if (SetOcclusionCullingWithSceneCheck.check != null)
		{
			SetOcclusionCullingWithSceneCheck.check.enabled = false;
			SetOcclusionCullingWithSceneCheck.check = null;
		}
	}
}
