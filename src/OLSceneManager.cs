/*
 * A singleton that loads and unloads additive Unity scenes, tracking pending loads by name, the
 * main scenes to restore from a save, and links from parent to child scenes. Async loads are
 * queued with activation held back, and Update releases the oldest one only when it has reached
 * 90% progress, the awake and expensive-operation managers are idle, and the loading screen is up
 * if one was asked for. The sceneLoaded callback clears the pending entry, sets the active scene
 * and unloads scenes cancelled mid-load. Unloads cascade through child scenes and hand off to a
 * SceneUnloader on the first root object when there is one, which later calls FinishUnloadScene.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ExtensionMethods;
using GlobalReference;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;

public class OLSceneManager : MonoBehaviour, IGlobalReference, GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload, GameSave.IGameSaveMainObjectBase
{
	/// <summary>
	/// Stages of a fade around gameplay loads; AbortFadeLoads branches on it, and Update hides the
	/// loading screen only while it is NONE.
	/// </summary>
	private enum LoadingFadeState
	{
		NONE,
		WAIT_FOR_TELEPORT_FINISH,
		FADE_TO_LOADING,
		FADE_FROM_LOADING,
		FULLY_FADED
	}

	[SerializeField]
	[UGW(true)]
	private UnityGuidWrapper guid;

	private static OLSceneManager _instance;

	private bool startupLoaded;

	/// <summary>
	/// Maps a scene name to whether it should become active when loaded; an entry lives from the
	/// load request until sceneLoaded fires, and its presence blocks duplicate load requests.
	/// </summary>
	private Dictionary<string, bool> loadingScenes;

	/// <summary>
	/// Async loads in request order; Update only ever works on the first entry, so queued scenes
	/// activate one at a time.
	/// </summary>
	private List<AsyncOperation> sceneLoadOps = new List<AsyncOperation>();

	/// <summary>
	/// Indexed by build index, true from the moment an unload starts until that scene loads again;
	/// build indices must stay below 64.
	/// </summary>
	private bool[] unloadedScenes = new bool[64];

	/// <summary>
	/// Static so SceneInit requests the startup scene only once, before any manager instance
	/// exists.
	/// </summary>
	private static bool loadingStartup;

	/// <summary>
	/// Scenes unloaded while still loading; sceneLoaded unloads each of them as soon as it arrives.
	/// </summary>
	private Dictionary<string, bool> cancelLoadScene;

	/// <summary>
	/// Saved list of main scenes that LoadSavedSceneConfiguration reloads; child and preload scenes
	/// stay out of it because they are loaded with isMainScene false.
	/// </summary>
	[SaveElement]
	private List<string> mainLoadedScenes = new List<string>(8);

	[SaveElement]
	private string desiredActiveScene;

	/// <summary>
	/// Parent scene name to child scene names, so unloading a parent also unloads its children
	/// recursively.
	/// </summary>
	private Dictionary<string, List<string>> childSceneDict;

	private bool requestedLoadingScreen;

	/// <summary>
	/// Set to 3 s after each load and 2 s after each unload starts; IsTryingToLoadAnything stays
	/// true until it runs out.
	/// </summary>
	private SimpleTimerReal postLoadTimer;

	/// <summary>
	/// Set by RequestLoadingScreenForCurrentLoads; while true, Update holds scene activation until
	/// the loading screen has been shown.
	/// </summary>
	private bool loadingScreenIsDesired;

	private static readonly string startupScene = "startup";

	private const float fadeDuration = 0.5f;

	private LoadingFadeState fadeState;

	private Updater.UpdateHandle fadeUpdateHandle;

	private Action fadeUpdateAction;

	private CombinedFade.FadeInstanceData loadingFade = new CombinedFade.FadeInstanceData(false);

	private List<SceneContainer.SceneReference[]> waitingToUnloadScenes = new List<SceneContainer.SceneReference[]>(8);

	private List<SceneContainer.SceneReference[]> waitingToLoadScenes = new List<SceneContainer.SceneReference[]>(8);

	private bool loadingScreenWaitForExternalFade;

	UnityEngine.Object IGlobalReference.Object => this;

	Guid IGlobalReference.guid => guid.GUID;

	public static OLSceneManager instance => _instance;

	public event Action<int> OnUnloadScene;

	public bool IsTryingToLoadAnything => loadingScenes.Count > 0 || postLoadTimer.SetAndNotFinished;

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

	/// <summary>
	/// A duplicate instance destroys its own object. The first one becomes the singleton,
	/// subscribes to sceneLoaded, and restores its saved fields before anything asks it to load.
	/// </summary>
	protected void Awake()
	{
		if (_instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			base.gameObject.SetActive(value: true);
		}
		else
		{
			Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Low;
			_instance = this;
			loadingScenes = new Dictionary<string, bool>();
			cancelLoadScene = new Dictionary<string, bool>();
			childSceneDict = new Dictionary<string, List<string>>();
			SceneManager.sceneLoaded += SceneManager_sceneLoaded;
			// Update runs only while async loads are pending; LoadUniqueSceneAdditiveAsync
			// re-enables it.
			base.enabled = false;
			GameSave.AddClassType(typeof(OLSceneManager));
			GameSave.AddSaveObject(this);
			GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
			GameSave.AddReload(this);
		}
	}

	/// <summary>
	/// When the save load reports failure, the scene list and active scene are cleared so nothing
	/// left over from before is reloaded.
	/// </summary>
	void GameSave.IGameSaveReload.Reload()
	{
		if (!GameSave.Load(guid._GUIDBytes, this, guid.base64cache))
		{
			mainLoadedScenes.Clear();
			desiredActiveScene = null;
		}
	}

	/// <summary>
	/// Runs for every scene Unity loads. Example: UnloadScene("a") while "a" is loading marks it
	/// cancelled; when it arrives here it is dropped from loadingScenes and then unloaded.
	/// </summary>
	private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
	{
		bool setActive = false;
		loadingScenes.TryGetValue(scene.name, out setActive);
		if (setActive || scene.name == desiredActiveScene)
		{
			SceneManager.SetActiveScene(scene);
		}
		// Must be removed before the cancel check; otherwise UnloadScene would still see the scene
		// as loading and only mark it cancelled again.
		loadingScenes.Remove(scene.name);
		postLoadTimer.Set(3f);
		if (cancelLoadScene.ContainsKey(scene.name))
		{
			cancelLoadScene.Remove(scene.name);
			UnloadScene(scene.name);
		}
		else
		{
			// A scene that loaded and stays loaded no longer counts as unloading.
			unloadedScenes[scene.buildIndex] = false;
		}
	}

	/// <summary>
	/// Returns false when nothing was saved. It passes isMainScene false because the names are
	/// already in mainLoadedScenes; true would add each one a second time.
	/// </summary>
	public bool LoadSavedSceneConfiguration()
	{
		if (mainLoadedScenes.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < mainLoadedScenes.Count; i++)
		{
			LoadUniqueSceneAdditiveAsync(mainLoadedScenes[i], setActiveScene: false, isMainScene: false);
		}
		return true;
	}

	/// <summary>
	/// Called by each SceneContainer at Start. Before the manager exists it loads the startup scene
	/// additively once and returns false, so the container waits for a scene load before
	/// proceeding.
	/// </summary>
	public static bool SceneInit(SceneContainer container)
	{
		if (instance == null && !loadingStartup)
		{
			loadingStartup = true;
			SceneManager.LoadScene(startupScene, LoadSceneMode.Additive);
		}
		return instance != null;
	}

	/// <summary>
	/// Synchronous variant: it skips scenes already loading or loaded and bypasses sceneLoadOps, so
	/// Update never gates it, while sceneLoaded still finishes the bookkeeping.
	/// </summary>
	public void LoadUniqueSceneAdditive(string sceneName, bool setActiveScene, bool isMainScene = true)
	{
		Scene sceneByName = SceneManager.GetSceneByName(sceneName);
		if (!loadingScenes.ContainsKey(sceneName) && !sceneByName.isLoaded)
		{
			if (isMainScene)
			{
				mainLoadedScenes.Add(sceneName);
			}
			loadingScenes.Add(sceneName, setActiveScene);
			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}
	}

	/// <summary>
	/// Drops queued fade loads. During the fade to loading it switches to fading back out; while
	/// waiting for a teleport it removes the fade and its update callback outright.
	/// </summary>
	public void AbortFadeLoads()
	{
		if (fadeState == LoadingFadeState.FADE_TO_LOADING)
		{
			waitingToLoadScenes.Clear();
			waitingToUnloadScenes.Clear();
			fadeState = LoadingFadeState.FADE_FROM_LOADING;
		}
		else if (fadeState == LoadingFadeState.WAIT_FOR_TELEPORT_FINISH)
		{
			waitingToLoadScenes.Clear();
			waitingToUnloadScenes.Clear();
			fadeState = LoadingFadeState.NONE;
			CombinedFade.RemoveFade(loadingFade);
			Updater.instance.RemoveUpdate(fadeUpdateHandle);
			fadeUpdateHandle.Invalidate();
		}
	}

	/// <summary>
	/// Stores the external-fade flag, then performs the unloads followed by the loads.
	/// </summary>
	public void GameplaySceneLoad(SceneContainer.SceneReference[] unloadScenes, SceneContainer.SceneReference[] loadScenes, bool loadingScreenWaitForExternalFade, bool suppressLoadingScreen, bool neoLoadingScreen)
	{
		this.loadingScreenWaitForExternalFade = loadingScreenWaitForExternalFade;
		DoGameplaySceneLoad(unloadScenes, loadScenes);
	}

	private void DoGameplaySceneLoad(SceneContainer.SceneReference[] unloadScenes, SceneContainer.SceneReference[] loadScenes)
	{
		for (int i = 0; i < unloadScenes.Length; i++)
		{
			instance.UnloadScene(unloadScenes[i].SceneName);
		}
		for (int j = 0; j < loadScenes.Length; j++)
		{
			instance.LoadUniqueSceneAdditiveAsync(loadScenes[j].SceneName, setActiveScene: false);
		}
	}

	/// <summary>
	/// Logs and returns when the scene is already loaded or loading. Unity stops async progress at
	/// 0.9 while allowSceneActivation is false, which is why Update checks for that value. Throws
	/// when Unity returns no operation.
	/// </summary>
	public void LoadUniqueSceneAdditiveAsync(string sceneName, bool setActiveScene, bool isMainScene = true)
	{
		Scene sceneByName = SceneManager.GetSceneByName(sceneName);
		if (sceneByName.isLoaded)
		{
			WriteConsole.Write(sceneName);
			WriteConsole.WriteLine(" is already loaded");
			return;
		}
		if (loadingScenes.ContainsKey(sceneName))
		{
			WriteConsole.Write(sceneName);
			WriteConsole.WriteLine(" is already loading");
			return;
		}
		if (isMainScene)
		{
			mainLoadedScenes.Add(sceneName);
		}
		loadingScenes.Add(sceneName, setActiveScene);
		WriteConsole.Write("OLSceneManager: Starting aa load ");
		WriteConsole.WriteLine(sceneName);
		AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		if (asyncOperation == null)
		{
			throw new Exception("Cannot load scene " + sceneName);
		}
		sceneLoadOps.Add(asyncOperation);
		// Activation is held back so Update can choose when the scene goes live.
		asyncOperation.allowSceneActivation = false;
		base.enabled = true;
	}

	/// <summary>
	/// Called by SceneUnloader once its deferred teardown is done; it flags the scene as unloading
	/// and starts Unity's unload of the unloader's own scene.
	/// </summary>
	public void FinishUnloadScene(SceneUnloader unloader)
	{
		unloadedScenes[unloader.gameObject.scene.buildIndex] = true;
		SceneManager.UnloadSceneAsync(unloader.gameObject.scene);
		postLoadTimer.Set(2f);
	}

	/// <summary>
	/// Indices outside the array report false instead of throwing.
	/// </summary>
	public bool IsUnloadingScene(int index)
	{
		if (index >= 0 && index < unloadedScenes.Length)
		{
			return unloadedScenes[index];
		}
		return false;
	}

	/// <summary>
	/// Children are unloaded first, recursively. A scene still loading is only marked for
	/// cancellation, and one not loaded is ignored once it is dropped from the main list. Otherwise
	/// listeners receive the build index, and a SceneUnloader on the first root takes over when
	/// present; without one, Unity unloads the scene at once.
	/// </summary>
	public void UnloadScene(string sceneName)
	{
		if (childSceneDict.TryGetValue(sceneName, out var children))
		{
			for (int i = 0; i < children.Count; i++)
			{
				UnloadScene(children[i]);
			}
		}
		mainLoadedScenes.Remove(sceneName);
		if (loadingScenes.ContainsKey(sceneName))
		{
			cancelLoadScene[sceneName] = true;
		}
		else
		{
			Scene sceneByName = SceneManager.GetSceneByName(sceneName);
			if (!sceneByName.isLoaded)
			{
				return;
			}
			WriteConsole.Write("OLSceneManager: Unloading scene ");
			WriteConsole.WriteLine(sceneName);
			// Fills the shared preallocated list, which is cleared on both paths below so its next
			// user starts from empty.
			sceneByName.GetRootGameObjects(Preallocations.gameObjectList);
			int count = Preallocations.gameObjectList.Count;
			if (this.OnUnloadScene != null)
			{
				this.OnUnloadScene(sceneByName.buildIndex);
			}
			if (count > 0)
			{
				// Only the first root object is checked for an unloader.
				SceneUnloader unloader = Preallocations.gameObjectList[0].GetComponent<SceneUnloader>();
				if (unloader != null)
				{
					unloadedScenes[sceneByName.buildIndex] = true;
					Preallocations.gameObjectList.Clear();
					unloader.Unload();
					return;
				}
			}
			Preallocations.gameObjectList.Clear();
			unloadedScenes[sceneByName.buildIndex] = true;
			SceneManager.UnloadSceneAsync(sceneByName);
			postLoadTimer.Set(2f);
		}
	}

	public void UnloadSceneChildren(SceneContainer.SceneReference[] childScenes, string parentScene)
	{
		for (int i = 0; i < childScenes.Length; i++)
		{
			childSceneDict.ListRemoveKeep(parentScene, childScenes[i].SceneName);
			UnloadScene(childScenes[i].SceneName);
		}
	}

	public void LoadSceneChildren(SceneContainer.SceneReference[] childScenes, string parentScene, bool clearChildList)
	{
		if (!childSceneDict.TryGetValue(parentScene, out var childList))
		{
			childList = new List<string>(childScenes.Length);
			childSceneDict.Add(parentScene, childList);
		}
		else if (clearChildList)
		{
			childList.Clear();
		}
		for (int i = 0; i < childScenes.Length; i++)
		{
			childList.Add(childScenes[i].SceneName);
		}
		for (int j = 0; j < childScenes.Length; j++)
		{
			LoadUniqueSceneAdditiveAsync(childScenes[j].SceneName, setActiveScene: false, isMainScene: false);
		}
	}

	public void LoadSceneChild(SceneContainer.SceneReference childScene, string parentScene)
	{
		if (!childSceneDict.TryGetValue(parentScene, out var childList))
		{
			childList = new List<string>();
			childSceneDict.Add(parentScene, childList);
		}
		childList.Add(childScene.SceneName);
		LoadUniqueSceneAdditiveAsync(childScene.SceneName, setActiveScene: false, isMainScene: false);
	}

	public void SetDesiredActiveScene(string sceneName)
	{
		desiredActiveScene = sceneName;
	}

	/// <summary>
	/// Handles only the head of sceneLoadOps each frame. Example: at progress 0.9 with no pending
	/// awakes and expense 0.5, activation is allowed at once if no loading screen is wanted; if one
	/// is wanted but was not shown last frame, this frame requests it and waits.
	/// </summary>
	protected void Update()
	{
		bool waitForLoadingScreen = false;
		if (sceneLoadOps.Count > 0)
		{
			AsyncOperation asyncOperation = sceneLoadOps[0];
			if (asyncOperation.isDone)
			{
				sceneLoadOps.RemoveAt(0);
			}
			else if (asyncOperation.progress >= 0.9f && !GameObjectAwakeManager.instance.HasObjects && ExpensiveOperationManager.instance.TotalExpense < 1f)
			{
				if (LoadingScreen.instance.screenOnLastFrame || !loadingScreenIsDesired)
				{
					WriteConsole.WriteLine("OLSceneManager: Allowing scene activation");
					asyncOperation.allowSceneActivation = true;
				}
				else
				{
					waitForLoadingScreen = true;
				}
			}
		}
		// Hides the screen only when every operation is done, nothing is waiting on it and no fade
		// is running.
		if (!waitForLoadingScreen && sceneLoadOps.Count == 0 && fadeState == LoadingFadeState.NONE)
		{
			HideLoadingScreen();
		}
		if (sceneLoadOps.Count == 0)
		{
			base.enabled = false;
		}
		else if (waitForLoadingScreen && loadingScreenIsDesired)
		{
			ShowLoadingScreen();
		}
	}

	/// <summary>
	/// requestedLoadingScreen makes repeated calls harmless, so the screen is requested only once
	/// per load.
	/// </summary>
	private void ShowLoadingScreen()
	{
		if (!requestedLoadingScreen)
		{
			requestedLoadingScreen = true;
			LoadingScreen.ShowLoadingScreen(this);
		}
	}

	/// <summary>
	/// Also clears the desire flag, so later loads show no screen unless one is requested again.
	/// </summary>
	private void HideLoadingScreen()
	{
		if (requestedLoadingScreen)
		{
			requestedLoadingScreen = false;
			LoadingScreen.HideLoadingScreen(this);
			loadingScreenIsDesired = false;
		}
	}

	public void RequestLoadingScreenForCurrentLoads()
	{
		loadingScreenIsDesired = true;
	}

	public void UnrequestLoadingScreenForCurrentLoads()
	{
		loadingScreenIsDesired = false;
	}

	/// <summary>
	/// Shows the screen right away, then unloads every main scene; UnloadScene removes each name
	/// from the list, so the loop ends. main_menu then loads as a new main scene.
	/// </summary>
	public void LoadMainMenu()
	{
		ShowLoadingScreen();
		RequestLoadingScreenForCurrentLoads();
		while (mainLoadedScenes.Count > 0)
		{
			UnloadScene(mainLoadedScenes[0]);
		}
		instance.LoadUniqueSceneAdditiveAsync("main_menu", setActiveScene: false);
	}
}
