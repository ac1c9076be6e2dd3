/*
 * Loads the opening scenes one second after Start, but only when a single scene is loaded, or two
 * scenes with build index 0 among them. A saved scene configuration takes priority over the
 * starting scene. When a default override is set, it becomes the desired active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadInitialScene : MonoBehaviour
{
	[SerializeField]
	protected SceneContainer.SceneReference startingScene;
	[SerializeField]
	protected SceneContainer.SceneReference defaultSceneOverride;
	[SerializeField]
	protected SceneContainer.SceneReference[] additionalScenes;

	private void Start()
	{
		// Invoke looks the method up by name, so the string must match LoadScene.
		Invoke("LoadScene", 1f);
	}

	public void LoadScene()
	{
		if(SceneManager.sceneCount == 1 || (SceneManager.sceneCount == 2 && SceneManager.GetSceneByBuildIndex(0).isLoaded))
		{
			// Passes false so no loading screen is requested. The additional scenes below load
			// even when a saved configuration was used.
			ForceLoadScene(false);
			if(additionalScenes != null)
			{
				for(int i = 0; i < additionalScenes.Length; ++i)
				{
					OLSceneManager.instance.LoadUniqueSceneAdditive(additionalScenes[i].SceneName, false, true);
				}
			}
		}
	}

	public void GentleLoadScene(bool showLoading = true)
	{
		if(!OLSceneManager.instance.LoadSavedSceneConfiguration())
		{
			if(!string.IsNullOrEmpty(defaultSceneOverride.SceneName))
				OLSceneManager.instance.SetDesiredActiveScene(defaultSceneOverride.SceneName);
			
			// Same as ForceLoadScene except that the load is asynchronous. The second argument is
			// false exactly when an override is set.
			OLSceneManager.instance.LoadUniqueSceneAdditiveAsync(startingScene.SceneName, string.IsNullOrEmpty(defaultSceneOverride.SceneName), true);

			if(showLoading)
				OLSceneManager.instance.RequestLoadingScreenForCurrentLoads();
		}
	}
	public void ForceLoadScene(bool showLoading = true)
	{
		if(!OLSceneManager.instance.LoadSavedSceneConfiguration())
		{
			if(!string.IsNullOrEmpty(defaultSceneOverride.SceneName))
				OLSceneManager.instance.SetDesiredActiveScene(defaultSceneOverride.SceneName);

			OLSceneManager.instance.LoadUniqueSceneAdditive(startingScene.SceneName, string.IsNullOrEmpty(defaultSceneOverride.SceneName), true);

			if(showLoading)
				OLSceneManager.instance.RequestLoadingScreenForCurrentLoads();
		}
	}
}
