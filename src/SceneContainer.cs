/*
 * Placed in a scene to load its related scenes through OLSceneManager: preload and additional
 * scenes by name, child scenes linked to this scene, and one chosen optional set of child scenes.
 * If the manager does not exist yet, Start waits for the next scene load and proceeds only if that
 * scene has build index 0. The chosen optional set is saved under this container's GUID and can be
 * changed remotely even while the container is not loaded; RefreshOptionalScene then swaps the
 * loaded set to match.
 */
using System;
using System.Runtime.InteropServices;
using GlobalReference;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneContainer : MonoBehaviour, IGlobalReference, GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveMainObjectBase
{
	[Serializable]
	public class SceneReference
	{
		[SerializeField]
		private string sceneName;

		public string SceneName => sceneName;
	}

	[Serializable]
	protected struct ChildSceneSet
	{
		[SerializeField]
		public SceneReference[] childScenes;
	}

	[SerializeField]
	[UGW(false)]
	private UnityGuidWrapper guid;

	[SerializeField]
	private SceneReference[] preloadScenes;

	[SerializeField]
	private SceneReference[] childScenes;

	[SerializeField]
	private SceneReference[] additionalScenes;

	[SerializeField]
	private ChildSceneSet[] optionalSets;

	/// <summary>
	/// The optional set actually loaded, or -1 for none; it differs from currentOptionalSet after a
	/// change until RefreshOptionalScene runs.
	/// </summary>
	private int loadedOptionalSceneIndex;

	/// <summary>
	/// Saved index of the chosen optional set; -1 means none.
	/// </summary>
	[SaveElement]
	protected int currentOptionalSet = -1;

	[SerializeField]
	protected int defaultOptionalSet = -1;

	UnityEngine.Object IGlobalReference.Object => this;

	Guid IGlobalReference.guid => guid.GUID;

	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes => guid._GUIDBytes;

	string GameSave.IGameSaveMainObjectAuto.guidBase64
	{
		get
		{
			return guid.base64cache;
		}
		set
		{
			guid.base64cache = value;
		}
	}

	private void Start()
	{
		if (!OLSceneManager.SceneInit(this))
		{
			SceneManager.sceneLoaded += SceneManager_sceneLoaded;
		}
		else
		{
			LoadScenes();
		}
	}

	private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
		if (arg0.buildIndex == 0)
		{
			LoadScenes();
		}
	}

	/// <summary>
	/// The default is applied before loading the save, so a saved value, when present, overrides
	/// it.
	/// </summary>
	private void LoadScenes()
	{
		if (optionalSets != null && optionalSets.Length > 0)
		{
			currentOptionalSet = defaultOptionalSet;
			GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
		}
		this.Init();
		if (preloadScenes != null)
		{
			for (int i = 0; i < preloadScenes.Length; i++)
			{
				OLSceneManager.instance.LoadUniqueSceneAdditiveAsync(preloadScenes[i].SceneName, setActiveScene: false, isMainScene: false);
			}
		}
		if (childScenes != null)
		{
			OLSceneManager.instance.LoadSceneChildren(childScenes, base.gameObject.scene.name, clearChildList: true);
		}
		// An index out of range, for example 3 with two sets, loads no optional set and records
		// -1.
		if (currentOptionalSet >= 0 && currentOptionalSet < optionalSets.Length)
		{
			loadedOptionalSceneIndex = currentOptionalSet;
			OLSceneManager.instance.LoadSceneChildren(optionalSets[currentOptionalSet].childScenes, base.gameObject.scene.name, clearChildList: false);
		}
		else
		{
			loadedOptionalSceneIndex = -1;
		}
		if (additionalScenes != null)
		{
			for (int j = 0; j < additionalScenes.Length; j++)
			{
				// Additional scenes count as main scenes, so they are saved and restored by
				// LoadSavedSceneConfiguration.
				OLSceneManager.instance.LoadUniqueSceneAdditiveAsync(additionalScenes[j].SceneName, setActiveScene: false, isMainScene: true);
			}
		}
	}

	/// <summary>
	/// Only records and saves the choice; the loaded scenes change when RefreshOptionalScene runs.
	/// </summary>
	public void SetOptionalScene(int sceneSetIndex)
	{
		if (currentOptionalSet != sceneSetIndex)
		{
			currentOptionalSet = sceneSetIndex;
			GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "currentOptionalSet", currentOptionalSet);
		}
	}

	/// <summary>
	/// When the container is not found, the field is written into its save data, and the returned
	/// base64 key cache is kept on the wrapper.
	/// </summary>
	public static void SetOptionalSceneRemote(UnityGuidWrapper myGuid, int index)
	{
		SceneContainer sceneContainer = GlobalReferences.Get<SceneContainer>(myGuid.GUID);
		if (sceneContainer == null)
		{
			myGuid.base64cache = GameSave.SaveField(myGuid._GUIDBytes, myGuid.base64cache, "currentOptionalSet", index);
		}
		else
		{
			sceneContainer.SetOptionalScene(index);
		}
	}

	public static void RefreshOptionalSceneRemote(UnityGuidWrapper myGuid)
	{
		SceneContainer sceneContainer = GlobalReferences.Get<SceneContainer>(myGuid.GUID);
		if (!(sceneContainer == null))
		{
			sceneContainer.RefreshOptionalScene();
		}
	}

	/// <summary>
	/// Unloads the old set's children, removing them from the parent's child list, before loading
	/// the new set. Example: loaded 0 and current 1 unloads set 0 and loads set 1; current -1 only
	/// unloads.
	/// </summary>
	public void RefreshOptionalScene()
	{
		if (loadedOptionalSceneIndex != currentOptionalSet)
		{
			if (loadedOptionalSceneIndex != -1)
			{
				OLSceneManager.instance.UnloadSceneChildren(optionalSets[loadedOptionalSceneIndex].childScenes, base.gameObject.scene.name);
			}
			loadedOptionalSceneIndex = currentOptionalSet;
			if (currentOptionalSet != -1 && currentOptionalSet < optionalSets.Length)
			{
				OLSceneManager.instance.LoadSceneChildren(optionalSets[currentOptionalSet].childScenes, base.gameObject.scene.name, clearChildList: false);
			}
		}
	}
}
