using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Put this on a persistent game object in the PreStartup scene
/// </summary>
public class PreStartup : MonoBehaviour
{
	/// <summary>
	/// Should have HDRP-6x6x6 attached to this
	/// </summary>
	[SerializeField]
	protected GameObject lightObject;

	/// <summary>
	/// These will be disabled
	/// </summary>
	[SerializeField]
	protected GameObject[] turnOffAndMove;

	/// <summary>
	/// These will be destroyed
	/// </summary>
	[SerializeField]
	protected GameObject[] objectsToDestroy;

	[SerializeField]
	public bool allowContinue;

	/// <summary>
	/// Starts at -2 so the startup scene load waits two ready Update calls: the first goes to -1,
	/// the second reaches 0 and loads.
	/// </summary>
	private int checkCount = -2;

	public static PreStartup instance {
		get;
		private set;
	}

	public static event Action OnFinishPreStartup;

	protected void Awake()
	{
		//Singleton
		instance = this;

		//Safe startup, lower texture quality for low VRAM maps
		bool platformShouldForceSafe = false;
        // Safe startup only runs when forced, which here means the command-line toggle, since the
        // platform flag is always false.
        bool doForceSafe = (platformShouldForceSafe || CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.SAFESTARTUP));
        if (doForceSafe)
		{
			//Check Vram
			int vramGbs = SystemInfo.graphicsMemorySize;
			// Values are in megabytes; NOSAFESTARTUP overrides the toggle. Each masterTextureLimit
			// step halves texture size, so 3 means one eighth resolution.
			if (vramGbs < 3800 && !CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.NOSAFESTARTUP))
			{
				//Safe startup for three intervals, 1gb, 2gb, 4gb
				if (vramGbs < 1200)
				{
					QualitySettings.masterTextureLimit = 3;
				}
				else if (vramGbs < 2200)
				{
					QualitySettings.masterTextureLimit = 2;
				}
				else
				{
					QualitySettings.masterTextureLimit = 1;
				}
			}
		}

		//Require game saves to load (for material and checksum stuff)
		GameSave.IsManagerReady();
	}

	/// <summary>
	/// Move objects loaded through the levelloader (because they have dontdestroyonloads) to this scene, get'em outta there!
	/// </summary>
	protected void MoveObjects()
	{
		Scene startupScene = SceneManager.GetSceneByName("startup");
		// Order matters: unparent first, because MoveGameObjectToScene works only on root objects,
		// then deactivate in the startup scene.
		for (int i = 0; i < turnOffAndMove.Length; i++)
		{
			turnOffAndMove[i].transform.SetParent(null);
			SceneManager.MoveGameObjectToScene(turnOffAndMove[i], startupScene);
			turnOffAndMove[i].SetActive(false);
		}
	}

	protected void DestroyObjects()
	{
		for (int i = 0; i < objectsToDestroy.Length; i++)
		{
			// Entries are nulled after destroying, so a second call skips them instead of touching
			// destroyed objects.
			if (objectsToDestroy[i] != null)
			{
				objectsToDestroy[i].SetActive(false);
				UnityEngine.Object.Destroy(objectsToDestroy[i]);
				objectsToDestroy[i] = null;
			}
		}
	}

	public void OnSpawn()
	{
		MoveObjects();
		// Destroy crap
		DestroyObjects();
		// Unload prestartup scene, but not until we're done with it? (if we unloaded aync after part 1/2, it'd error. Since we may need it?)
		UnloadAsync();

		if (OnFinishPreStartup != null)
		{
			OnFinishPreStartup();
		}

        // Cleared after the finish event so listeners can still read the instance while it is
        // raised.
        instance = null;
	}

	protected void Update()
	{
		//Wait until now to avoid corrutpting the game save
		if (!GameSave.IsManagerReady())
		{
			return;
		}

		// Once the lighting scene is loaded this disables Update entirely, so any pending startup
		// load check stops as well.
		if (lightObject)
		{
			//Startup? We were told to load the light scene
			if (SceneManager.GetSceneByName("LightingScene").isLoaded)
			{
				lightObject.SetActive(false);

				//Done with update!
				enabled = false;
			}
		}

		// The load is issued once; after 0 the counter never goes negative again.
		if (checkCount < 0)
		{
			//Skip a frame
			checkCount++;
			// Guarded so an already loaded startup scene is not loaded a second time additively.
			if (checkCount == 0)
			{
				//Load the first "spawn/Continue/New Game" scene (startup)
				if (!SceneManager.GetSceneByName("startup").isLoaded)
				{
					WriteConsole.Log("Loading startup");
					SceneManager.LoadSceneAsync("startup", LoadSceneMode.Additive);
				}
			}
		}
	}

	public void UnloadAsync()
	{
		//This script has to stick around for a bit (Since UnloadSceneAsync will produce errors if not told not to unload this scene?)
		WriteConsole.Log("Unloading prestartup");
		SceneManager.UnloadSceneAsync("PreStartup");

		//Turn off runInBackground when not in VR
		if (VRModeManager.instance != null && !VRModeManager.instance.isVR)
		{
			Application.runInBackground = false;
		}
	}

	public void TryMoveRefProbeCam()
    {
		GameObject[] objs = this.gameObject.scene.GetRootGameObjects();
        for (int i = 0; i < objs.Length; ++i)
        {
            if (objs[i].GetComponent<Camera>())
            {
                SceneManager.MoveGameObjectToScene(objs[i], SceneManager.GetSceneByName("Startup"));
            }
        }
    }
}
