/*
 * Defers a scene's unload: Unload records the build index and hands the roots to the awake manager
 * once, and FinishUnload later lets OLSceneManager unload the scene.
 */
using UnityEngine;

public class SceneUnloader : MonoBehaviour
{
	[SerializeField]
	protected GameObject[] roots;

	private bool unloaded;

	public int myBuildIndex { get; private set; }

	public GameObject[] Objects => roots;

	public bool pooledPrefabsUnloaded { get; set; }

	public void Unload()
	{
		myBuildIndex = base.gameObject.scene.buildIndex;
		if (!unloaded)
		{
			GameObjectAwakeManager.instance.AddUnloadRoots(this);
			unloaded = true;
		}
	}

	public void FinishUnload()
	{
		OLSceneManager.instance.FinishUnloadScene(this);
	}
}
