/*
 * Loads and unloads configured scenes when executed through IExec, the context menu, or a collider
 * entering. A required objective can block it. Non-main loads unload each scene and then load each
 * scene asynchronously. Otherwise, both lists and the loading-screen flags go to
 * GameplaySceneLoad.
 */
using UnityEngine;

public class LoadSceneTrigger : MonoBehaviour, IExec
{
	[SerializeField]
	SceneContainer.SceneReference[] loadScenes;
	[SerializeField]
	SceneContainer.SceneReference[] unloadScenes;
	[SerializeField]
	SceneContainer.SceneReference desiredActiveScene;
	[SerializeField]
	protected bool nonMainLoad;
	[SerializeField]
	protected bool loadingScreenWaitForExternalFade;
	[SerializeField]
	protected bool suppressLoadingScreen;
	[SerializeField]
	protected bool neoLoadingScreen;

	[SerializeField]
	protected ObjectiveDefinition requireObjectiveComplete;

	/// <summary>
	/// Static, so it stops collision-triggered loads for every instance; Execute and the context
	/// menu ignore it.
	/// </summary>
	public static bool DisableAll;

	void IExec.Execute()
	{
		Load();
	}

	[ContextMenu("Execute")]
	public void Load()
	{
		// A missing objective reference means no gate.
		if(requireObjectiveComplete != null && !ObjectiveManager.instance.IsObjectiveComplete(requireObjectiveComplete))
			return;
		
		if(!string.IsNullOrEmpty(desiredActiveScene.SceneName))
			OLSceneManager.instance.SetDesiredActiveScene(desiredActiveScene.SceneName);

		if(nonMainLoad)
		{
			for(int i = 0; i < unloadScenes.Length; ++i)
			{
				OLSceneManager.instance.UnloadScene(unloadScenes[i].SceneName);
			}
			for(int i = 0; i < loadScenes.Length; ++i)
			{
				// The third argument is always false in this branch.
				OLSceneManager.instance.LoadUniqueSceneAdditiveAsync(loadScenes[i].SceneName, false, !nonMainLoad);
			}
		}
		else
		{
			OLSceneManager.instance.GameplaySceneLoad(unloadScenes, loadScenes, loadingScreenWaitForExternalFade, suppressLoadingScreen, neoLoadingScreen);
		}
	}

	protected void OnTriggerEnter(Collider coll)
	{
		if(!DisableAll)
			Load();
	}
}
