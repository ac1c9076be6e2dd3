using UnityEngine;
using UnityEngine.SceneManagement;
using SceneReference = SceneContainer.SceneReference;


public class SetOcclusionCullingWithSceneCheck : MonoBehaviour, IExec
{
	[SerializeField]
	bool cullingValue;

	[SerializeField]
	SceneReference sceneMustBeUnloaded;

	public static SetOcclusionCullingWithSceneCheck check;

	protected void Awake()
	{
		enabled = false;
	}

	int buildIndex = -1;

	/// <summary>
	/// Only one pending check runs at a time, so a newer call cancels the older one.
	/// </summary>
	void IExec.Execute ()
	{
		// If we just called Execute() then we need to disable
		if (check != null)
		{
			check.enabled = false;
			check = null;
		}

		bool sceneIsUnloaded = true; // if for any reason we can't find, we say that the scene is unloaded... which saves from disabling

		// The build index is cached after the first lookup, so later calls query by index rather
		// than by name.
		if (buildIndex == -1)
		{
			Scene scene = SceneManager.GetSceneByName(sceneMustBeUnloaded.SceneName);
			if (scene.IsValid())
			{
				buildIndex = scene.buildIndex;
				// The variable is named as if it meant unloaded, but it holds isLoaded; a loaded
				// scene defers the change.
				sceneIsUnloaded = scene.isLoaded;
			}
		}
		else
		{
			sceneIsUnloaded = SceneManager.GetSceneByBuildIndex(buildIndex).isLoaded;
		}

		// When the scene is not found or not loaded, the value is applied at once.
		if (buildIndex == -1 || sceneIsUnloaded == false)
		{
			VRModeManager.instance.UseOcclusionCulling = cullingValue;
		}
		else // we found build index and we should wait for the scene to unload
		{
			enabled = true;
			check = this;
		}
	}

	/// <summary>
	/// Runs only while enabled as the pending check and applies the value once the scene is no
	/// longer loaded.
	/// </summary>
	protected void Update()
	{
		if (SceneManager.GetSceneByBuildIndex(buildIndex).isLoaded == false)
		{
			enabled = false;
			VRModeManager.instance.UseOcclusionCulling = cullingValue;
			check = null;
		}
	}
}
