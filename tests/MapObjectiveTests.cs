using System;
using System.Collections.Generic;
using GlobalReference;
using QuestInternals;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// Map, objectives and the loading screen.
public class MapObjectiveTests
{
	static UnityGuidWrapper NewGuid(byte[] bytes = null)
	{
		var g = new UnityGuidWrapper();
		g.SetGuid(bytes ?? Guid.NewGuid().ToByteArray());
		return g;
	}

	// The megamap camera as the map scene holds it: overview at size 40, first close-up at 20.
	static MegamapCameraController MakeMapCamera()
	{
		return TestKit.Make<MegamapCameraController>(m =>
		{
			Camera cam = new GameObject("map camera").AddComponent<Camera>();
			MeshRenderer marker = new GameObject("objective marker").AddComponent<MeshRenderer>();
			marker.sharedMaterial = new Material((Shader)null);
			TestKit.Set(m, "myCamera", cam);
			TestKit.Set(m, "zoomedOutPoint", new MegamapCameraController.MapCameraPoint { size = 40f });
			TestKit.Set(m, "zoomedInPoints", new[] { new MegamapCameraController.MapCameraPoint { size = 20f } });
			TestKit.Set(m, "objectiveMarker", marker);
			TestKit.Set(m, "objectiveMaterial", new Material((Shader)null));
		});
	}

	static void Destroy(params Object[] objects)
	{
		foreach (Object o in objects) Object.Destroy(o is Component c ? c.gameObject : o);
		EngineLoop.RunFrame();
	}

	static ObjectiveManager MakeObjectiveManager(ObjectiveDefinition[] all, byte[] guid)
	{
		ObjectiveManager m = TestKit.Make<ObjectiveManager>(o =>
		{
			TestKit.Set(o, "allObjectives", all);
			TestKit.Set(o, "guid", NewGuid(guid));
		});
		// Start runs here; its Update then needs the player rig (VRModeManager), which this test does not build.
		EngineLoop.RunFrame();
		m.enabled = false;
		return m;
	}

	[Fact]
	public void AnObjectiveCompletedSavedAndLoadedAgainRunsItsCompleteLoadActions()
	{
		// A completed objective's load action hides a scene object (referenced by guid, as quest actions are).
		byte[] doorGuid = Guid.NewGuid().ToByteArray();
		var field = new GlobalReferenceField();
		TestKit.Set(field, "guid", NewGuid(doorGuid));
		var hideDoor = new QuestAction();
		TestKit.Set(hideDoor, "target", field);
		TestKit.Set(hideDoor, "paramType", QuestAction.ParamType.SETACTIVE);
		TestKit.Set(hideDoor, "boolParam", false);
		ObjectiveDefinition objective = ScriptableObject.CreateInstance<ObjectiveDefinition>();
		objective.name = "tplayer_open_the_gate";
		TestKit.Set(objective, "questsToLoad", new QuestData[0]);
		TestKit.Set(objective, "incompleteLoadActions", new QuestAction[0]);
		TestKit.Set(objective, "completeLoadActions", new[] { hideDoor });
		TestKit.Set(objective, "completeActions", new QuestAction[0]);
		objective.indicatorData = new List<ObjectiveDefinition.ObjectiveIndicatorData>();
		var all = new[] { objective };
		byte[] managerGuid = Guid.NewGuid().ToByteArray();
		MegamapCameraController map = MakeMapCamera();

		GlobalReferenceGameObject door = TestKit.Make<GlobalReferenceGameObject>(d => TestKit.Set(d, "guid", NewGuid(doorGuid)));
		ObjectiveManager first = MakeObjectiveManager(all, managerGuid);
		first.LoadObjective(objective);
		first.CompleteObjective(objective);
		first.LoadObjective(objective); // a quest loads it again after completion
		Assert.False(door.gameObject.activeSelf);

		// Saved as GameSave saves an automatic object, written to disk, and read back from disk.
		GameSave.Save(first.guidBytes, first, first.guidBase64);
		GameSave.WriteToDisk();
		GameSave.DeleteSaveObject(typeof(ObjectiveManager), managerGuid);
		GameSave.SetSaveSlot(GameSave.GetSaveSlot());
		GameSave.RemoveSaveObject(first);
		first.UnloadObjective(objective);
		Destroy(first, door);

		// The scene again: the door is back, and the manager loads the save.
		GlobalReferenceGameObject door2 = TestKit.Make<GlobalReferenceGameObject>(d => TestKit.Set(d, "guid", NewGuid(doorGuid)));
		ObjectiveManager second = MakeObjectiveManager(all, managerGuid);
		try
		{
			Assert.True(second.IsObjectiveComplete(objective));
			Assert.True(second.IsObjectiveLoaded(objective));
			Assert.False(door2.gameObject.activeSelf);
		}
		finally
		{
			second.UnloadObjective(objective);
			GameSave.RemoveSaveObject(second);
			GameSave.DeleteSaveObject(typeof(ObjectiveManager), managerGuid);
			Destroy(second, door2, map);
		}
	}

	[Fact]
	public void ASceneLoadedBehindAnEarlyLoadingScreenActivates()
	{
		const string sceneName = "tplayer_behind_loading";
		SceneManager.RegisterScene(sceneName, () => new GameObject("tplayer scene content"));
		Camera cam = TestKit.Make<Camera>(c => c.gameObject.tag = "MainCamera");
		OLSceneManager scenes = OLSceneManager.instance != null ? OLSceneManager.instance
			: TestKit.Make<OLSceneManager>(s => TestKit.Set(s, "guid", NewGuid()));

		// A source asks for the loading screen before the screen's own Awake (as quitting to the menu can). A startup
		// screen another test keeps is set aside meanwhile (it would take the request and freeze time for good).
		LoadingScreen kept = LoadingScreen.instance;
		TestKit.SetStatic(typeof(LoadingScreen), "instance", null);
		object quitting = new object();
		LoadingScreen.ShowLoadingScreen(quitting);
		LoadingScreen screen = TestKit.MakeLoadingScreen();
		try
		{
			Assert.True(screen.IsShowing);
			scenes.LoadUniqueSceneAdditiveAsync(sceneName, setActiveScene: false, isMainScene: false);
			scenes.RequestLoadingScreenForCurrentLoads();
			EngineLoop.RunFrames(5); // game time is frozen behind the screen
			Assert.True(SceneManager.GetSceneByName(sceneName).isLoaded);
		}
		finally
		{
			LoadingScreen.HideLoadingScreen(quitting);
			EngineLoop.RunFrames(40);
			TimeManager.instance.RemoveMod(screen);
			scenes.UnloadScene(sceneName);
			Destroy(screen, cam);
			if (kept != null) TestKit.SetStatic(typeof(LoadingScreen), "instance", kept);
		}
	}

	static MegamapIcon MakeIcon(bool scaling)
	{
		GameObject go = new GameObject("icon");
		go.SetActive(false);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<MeshFilter>();
		MegamapIcon icon = go.AddComponent<MegamapIcon>();
		TestKit.Set(icon, "scaling", scaling);
		go.SetActive(true);
		return icon;
	}

	[Fact]
	public void AnIconNeverAddedLeavingTheMapDoesNotStopTheNextRescale()
	{
		MegamapCameraController map = MakeMapCamera();
		MegamapIconManager.instance.Init();
		MegamapIcon scaled = MakeIcon(true);
		MegamapIcon fixedSize = MakeIcon(false);
		Assert.Equal(2f, scaled.transform.localScale.x, 3);

		// The map zooms out further, and in the same frame a fixed-size icon leaves the map.
		TestKit.Get<Camera>(map, "myCamera").orthographicSize = 60f;
		map.OnChangeCamera();
		fixedSize.gameObject.SetActive(false);
		EngineLoop.RunFrames(2);
		Assert.Equal(3f, scaled.transform.localScale.x, 3);

		Destroy(scaled, fixedSize, map);
	}

	// Megamap.Update: a landmark the pet lands on waits on the map to be drawn: the pending indicator shows where the
	// landmark is on the map with its drawing cleared once, and the landmark stays current until drawn.
	[Fact]
	public void ALandmarkThePetLandsOnShowsOnTheMapToBeDrawn()
	{
		VRModeManager previousMode = VRModeManager._instance;
		VRModeManager mode = TestKit.GamepadVRMode();
		PlayerToolHand previousHand = PlayerToolHand.rightHand;
		GameObject handAnim = new GameObject("hand animator");
		handAnim.SetActive(false);
		PlayerToolHand hand = TestKit.Make<PlayerToolHand>(h =>
		{
			h.gameObject.AddComponent<NoneHandHandler>();
			TestKit.Set(h, "handAnim", handAnim.AddComponent<HandAnimator>());
		}, "RightHand");
		MegamapCameraController map = MakeMapCamera();
		Camera mapCamera = TestKit.Get<Camera>(map, "myCamera");
		mapCamera.orthographic = true; // at the origin, size 40, square
		mapCamera.targetTexture = new RenderTexture(new RenderTextureDescriptor { width = 256, height = 256 });
		GameObject cell = new GameObject("drawn cell");
		PlayerHandTriggerLandmark indicator = TestKit.Make<PlayerHandTriggerLandmark>(t =>
		{
			TestKit.Set(t, "drawingIndicator", new GameObject("drawing indicator"));
			TestKit.Set(t, "mapDisplayElements", new[] { cell });
		});
		indicator.gameObject.SetActive(false);
		Megamap megamap = TestKit.Make<Megamap>(m =>
		{
			m.gameObject.AddComponent<PlayerPickupableObject>();
			TestKit.Set(m, "pendingLandmarkIndicator", indicator);
		});
		LandedInteractionLandmark landmark = TestKit.Make<LandedInteractionLandmark>(l =>
		{
			var activator = new GlobalReferenceField();
			TestKit.Set(activator, "guid", NewGuid());
			TestKit.Set(l, "landmarkActivator", activator);
			TestKit.Set(l, "playerLandmarkHintTriggers", new GameObject[0]);
		});
		landmark.transform.position = new Vector3(20f, -10f, 5f);
		try
		{
			landmark.OnPetLanded(null);
			EngineLoop.RunFrame();
			Assert.Same(landmark, LandedInteractionLandmark.CurrentLandmark);
			Assert.True(indicator.gameObject.activeSelf);
			Assert.Equal(new Vector3(0.75f, 0.375f, 0f), indicator.transform.localPosition);
			Assert.False(cell.activeSelf);

			cell.SetActive(true); // drawn since: kept
			EngineLoop.RunFrame();
			Assert.True(cell.activeSelf);
		}
		finally
		{
			landmark.OnPetTakeoff(null);
			Destroy(megamap, indicator, landmark, hand, handAnim, cell, map, mode);
			VRModeManager._instance = previousMode;
			TestKit.SetStatic(typeof(PlayerToolHand), "rightHand", previousHand);
		}
	}

	// MinimapCameraController.LateUpdate: a target that jumps further than snapDist (a teleport) takes the camera
	// straight there; a shorter move eases at maxTranslateSpeed.
	[Fact]
	public void TheMinimapCameraSnapsToATargetThatTeleports()
	{
		Transform player = new GameObject("minimap target").transform;
		Camera cam = new GameObject("minimap camera").AddComponent<Camera>();
		MinimapCameraController minimap = TestKit.Make<MinimapCameraController>(m =>
		{
			TestKit.Set(m, "myCamera", cam);
			TestKit.Set(m, "cameraTargets", new[] { player });
			TestKit.Set(m, "worldOffset", new Vector3(0f, 100f, 0f));
			TestKit.Set(m, "maxSize", 100f);
			TestKit.Set(m, "maxTranslateSpeed", 10f);
			TestKit.Set(m, "snapDist", 50f);
		});
		try
		{
			player.position = new Vector3(290f, 0f, 0f);
			EngineLoop.RunFrame(0.1f);
			Assert.Equal(new Vector3(290f, 100f, 0f), minimap.transform.position);

			player.position = new Vector3(300f, 0f, 0f);
			EngineLoop.RunFrame(0.1f);
			Assert.Equal(291f, minimap.transform.position.x, 3);
		}
		finally
		{
			ExpensiveOperationManager.instance.RemoveNotify(minimap);
			Destroy(minimap, cam, player);
		}
	}

	// MinimapIcon.OnEnable/OnDisable: an icon that shows on the radar is in the list the radar draws while enabled.
	[Fact]
	public void AnIconThatShowsOnTheRadarIsDrawnByItWhileEnabled()
	{
		MinimapIcon icon = TestKit.Make<MinimapIcon>(i => TestKit.Set(i, "_showOnRadar", true));
		Assert.Contains(icon, MinimapRadar.allIcons);
		icon.enabled = false;
		Assert.DoesNotContain(icon, MinimapRadar.allIcons);
		Destroy(icon);
	}
}
