using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using AwesomeTechnologies;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Mends in src/ that had no test yet (each test fails with its mend reverted).
public class MendTests
{
	static void Destroy(params Object[] objects)
	{
		foreach (Object o in objects)
		{
			if (o != null) Object.Destroy(o is Component c ? c.gameObject : o);
		}
		EngineLoop.RunFrame();
	}

	// ObjectiveIcon.OnEnable: the shader's _StartTime is written to the icon's renderer each time the icon shows.
	[Fact]
	public void AnObjectiveIconsRendererGetsTheTimeItWasEnabled()
	{
		EngineLoop.RunFrame();
		MeshRenderer iconRenderer = new GameObject("icon renderer").AddComponent<MeshRenderer>();
		ObjectiveIcon icon = TestKit.Make<ObjectiveIcon>(i => TestKit.Set(i, "iconRenderer", iconRenderer));
		var block = new MaterialPropertyBlock();
		try
		{
			float shown = Time.timeSinceLevelLoad;
			iconRenderer.GetPropertyBlock(block);
			Assert.Equal(shown, block.GetFloat("_StartTime"));

			EngineLoop.RunFrames(3);
			icon.gameObject.SetActive(false);
			icon.gameObject.SetActive(true);
			iconRenderer.GetPropertyBlock(block);
			Assert.Equal(Time.timeSinceLevelLoad, block.GetFloat("_StartTime"));
			Assert.True(Time.timeSinceLevelLoad > shown);
		}
		finally
		{
			Destroy(icon, iconRenderer);
		}
	}

	// ObjectiveNotificationElement.Set: a second objective notified before the first one's 10 s are up keeps the
	// "open to objectives" state for its own 10 s; the first notification's stop timer no longer ends it early.
	[Fact]
	public void ANewerObjectiveNotificationIsNotCutShortByTheOlderOnesStopTimer()
	{
		GameObject hint = new GameObject("open objectives hint");
		ObjectiveNotificationElement element = TestKit.Make<ObjectiveNotificationElement>(e =>
		{
			TestKit.Set(e, "text", new GameObject("text").AddComponent<TextMeshPro>());
			TestKit.Set(e, "incompleteObject", new GameObject("incomplete"));
			TestKit.Set(e, "failedObject", new GameObject("failed"));
			TestKit.Set(e, "completeObject", new GameObject("complete"));
			TestKit.Set(e, "openObjectivesHintParent", hint);
		});
		ObjectiveDefinition first = ScriptableObject.CreateInstance<ObjectiveDefinition>();
		ObjectiveDefinition second = ScriptableObject.CreateInstance<ObjectiveDefinition>();
		var incomplete = new ObjectiveManager.ObjectiveRuntimeData { state = ObjectiveManager.ObjectiveState.INCOMPLETE };
		try
		{
			element.Set(first, incomplete);
			Assert.Equal(3, ObjectiveNotificationUI.OpenToObjectives);
			TestKit.Run(6f);
			Assert.True(hint.activeSelf);

			element.Set(second, incomplete);
			Assert.False(hint.activeSelf);
			TestKit.Run(5f); // past the first notification's 10 s
			Assert.Equal(3, ObjectiveNotificationUI.OpenToObjectives);
			Assert.True(hint.activeSelf);
			TestKit.Run(5.2f); // past the second's
			Assert.Equal(0, ObjectiveNotificationUI.OpenToObjectives);
		}
		finally
		{
			ObjectiveNotificationUI.OpenToObjectives = 0;
			Destroy(element, hint);
		}
	}

	// MinimapCameraController.LateUpdate: the camera's size eases toward the size the targets need at maxScaleSpeed
	// per second, rather than jumping there.
	[Fact]
	public void TheMinimapCameraSizeEasesTowardItsTargetsAtTheScaleSpeed()
	{
		Transform a = new GameObject("target a").transform;
		Transform b = new GameObject("target b").transform;
		b.position = new Vector3(20f, 0f, 0f); // 20 apart: size 22 with the 1.1 margin
		Camera cam = new GameObject("minimap camera").AddComponent<Camera>();
		cam.orthographicSize = 10f;
		MinimapCameraController minimap = TestKit.Make<MinimapCameraController>(m =>
		{
			TestKit.Set(m, "myCamera", cam);
			TestKit.Set(m, "cameraTargets", new[] { a, b });
			TestKit.Set(m, "minSize", 5f);
			TestKit.Set(m, "maxSize", 100f);
			TestKit.Set(m, "maxScaleSpeed", 10f);
			TestKit.Set(m, "maxTranslateSpeed", 100f);
			TestKit.Set(m, "snapDist", 1000f);
		});
		try
		{
			EngineLoop.RunFrame(0.1f);
			Assert.True(minimap.enabled, "the minimap camera was left disabled");
			Assert.Equal(11f, cam.orthographicSize, 3);
			EngineLoop.RunFrame(0.5f);
			Assert.Equal(16f, cam.orthographicSize, 3);
			EngineLoop.RunFrames(10, 0.2f);
			Assert.Equal(22f, cam.orthographicSize, 3);
		}
		finally
		{
			ExpensiveOperationManager.instance.RemoveNotify(minimap);
			Destroy(minimap, cam, a, b);
		}
	}

	// QUAVITOFog.OnEnable: the fog object's settings reach the scene through EnvironmentLightingManager (its main
	// light becomes the scene's sun on the manager's next update).
	[Fact]
	public void EnablingQuavitoFogAppliesItsMainLightThroughTheLightingManager()
	{
		Light sun = new GameObject("fog sun").AddComponent<Light>();
		QUAVITOFog fog = TestKit.Make<QUAVITOFog>(f => f.mainLight = sun);
		try
		{
			EngineLoop.RunFrames(2);
			Assert.Same(sun, RenderSettings.sun);
			Assert.Same(sun, EnvironmentLightingManager.instance._debug_currentSettings.mainLight);
		}
		finally
		{
			Destroy(fog, sun);
		}
	}

	// AnimEventAudio.OnUpdate: events stop when the camera is out of range across the ground (x or z); the camera's
	// height above the animal does not count.
	[Fact]
	public void AnimationEventsStopForACameraFarAcrossTheGroundNotForOneHighAbove()
	{
		VRModeManager previous = VRModeManager._instance;
		Camera cam = new GameObject("player camera").AddComponent<Camera>();
		cam.transform.position = new Vector3(2f, 50f, -3f);
		VRModeManager mode = TestKit.GamepadVRMode(cam);
		Animator anim = null;
		AnimEventAudio audio = TestKit.Make<AnimEventAudio>(x =>
		{
			anim = x.gameObject.AddComponent<Animator>();
			TestKit.Set(x, "maxEventAABSRange", 10f);
		});
		try
		{
			Assert.True(anim.fireEvents, "a camera high above stopped the events");

			cam.transform.position = new Vector3(2f, 0f, 30f);
			audio.OnUpdate();
			Assert.False(anim.fireEvents, "a camera 30 away along z did not stop the events");

			cam.transform.position = new Vector3(-4f, 80f, 9f);
			audio.OnUpdate();
			Assert.True(anim.fireEvents);
		}
		finally
		{
			VRModeManager._instance = previous;
			Destroy(audio, mode, cam);
		}
	}

	// RewiredMeleeControlHints.Shutdown: the miss prompt's 5 s timer (after five swings without a hit) goes with the
	// hint; if the hint is shut down first, the timer does not mark the melee hint learnt later.
	[Fact]
	public void AMeleeHintShutDownAfterFiveMissesIsNotMarkedLearntFiveSecondsLater()
	{
		OptionsTests.EnsureOptions();
		VRModeManager previousMode = VRModeManager._instance;
		VRModeManager mode = TestKit.GamepadVRMode();
		RewiredControlHintManager previousHints = RewiredControlHintManager.instance;
		GameObject floaterObject = new GameObject("FloatingControlHint");
		floaterObject.SetActive(false);
		FloatingControlHint floater = floaterObject.AddComponent<FloatingControlHint>();
		TestKit.Set(floater, "floatingParent", new GameObject("floating parent"));
		RewiredControlHintManager hintManager = TestKit.Make<RewiredControlHintManager>(m => TestKit.Set(m, "floatingHint", floater));
		var swing = new RewiredControlHintManager.HintInfo { text = "Swing", actions = new string[0] };
		var miss = new RewiredControlHintManager.HintInfo { text = "Swing closer", actions = new string[0] };
		RewiredMeleeControlHints hints = TestKit.Make<RewiredMeleeControlHints>(h =>
		{
			foreach (string f in new[] { "hammerSwing", "batonSwing" }) TestKit.Set(h, f, swing);
			foreach (string f in new[] { "hammerWiff", "batonWiff" }) TestKit.Set(h, f, miss);
		});
		bool hadBaton = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON);
		PlayerInventory.instance.Unlock(PlayerInventory.PlayerUnlocks.BATON);
		try
		{
			HintManager.instance.ResetHint(HintManager.Hints.HITSTUFF);
			if (HintManager.hintQueue.Count > 0) HintManager.StopAllHints();
			HintManager.RequestHint(HintManager.Hints.HITSTUFF);
			Assert.Equal(HintManager.Hints.HITSTUFF, Assert.Single(HintManager.hintQueue));

			// The melee tool raises its swing event for each swing that hits nothing.
			var raiseSwing = (Action)typeof(PlayerToolMelee).GetField("OnMeleeSwing", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			for (int i = 0; i < 5; i++) raiseSwing();

			hints.enabled = false; // the hint's display goes away
			Assert.Empty(HintManager.hintQueue);
			TestKit.Run(5.2f);
			Assert.True(HintManager.instance.IsEnabled(HintManager.Hints.HITSTUFF), "the shut-down hint was marked learnt by its old timer");
		}
		finally
		{
			if (!hadBaton) PlayerInventory.instance.Lock(PlayerInventory.PlayerUnlocks.BATON);
			HintManager.instance.ResetHint(HintManager.Hints.HITSTUFF);
			TestKit.SetStatic(typeof(RewiredControlHintManager), "instance", previousHints);
			VRModeManager._instance = previousMode;
			Destroy(hints, hintManager, floaterObject, mode);
		}
	}

	static void RestoreTeleportLists(object[] kept)
	{
		PlayerTeleport.RemoveImmobilizingObject(SpawnPointManager.instance);
		TestKit.RestoreTeleportLists(kept);
	}

	// A spawn point and the player's PlayerSpawning, as the scene and the rig hold them; kept inactive so the spawn
	// runs only when the test asks (TeleportSpawnAt).
	static PlayerSpawning MakeSpawn(bool fullyImmobilized, out PlayerSpawnPoint point)
	{
		GameObject pointObject = new GameObject("spawn point");
		pointObject.SetActive(false);
		pointObject.transform.position = new Vector3(5f, 0f, 7f);
		point = pointObject.AddComponent<PlayerSpawnPoint>();
		TestKit.Set(point, "fullyImmobilizedSpawn", fullyImmobilized);
		TestKit.Set(point, "OnRespawnHere", null);
		GameObject playerObject = new GameObject("player");
		playerObject.SetActive(false);
		PlayerSpawning spawning = playerObject.AddComponent<PlayerSpawning>();
		TestKit.Set(spawning, "linked", new PlayerSpawning[0]);
		return spawning;
	}

	// PlayerSpawning.SpawnAt: a spawn point that immobilises the player fully keeps the player immobilised after the
	// spawn; an ordinary spawn point frees the player.
	[Fact]
	public void AFullyImmobilisedSpawnKeepsThePlayerImmobilised()
	{
		VRModeManager previous = VRModeManager._instance;
		VRModeManager mode = TestKit.GamepadVRMode();
		object[] kept = TestKit.EnsureTeleportLists();
		PlayerSpawning player = MakeSpawn(true, out PlayerSpawnPoint fully);
		PlayerSpawning player2 = MakeSpawn(false, out PlayerSpawnPoint ordinary);
		try
		{
			player.TeleportSpawnAt(fully);
			Assert.Equal(fully.transform.position, player.transform.position);
			Assert.True(PlayerTeleport.fullyImmobilized);
			Assert.True(PlayerTeleport.immobilized);

			player2.TeleportSpawnAt(ordinary);
			Assert.False(PlayerTeleport.immobilized);
		}
		finally
		{
			RestoreTeleportLists(kept);
			VRModeManager._instance = previous;
			Destroy(player, player2, fully, ordinary, mode);
		}
	}

	// PerfWatch.OnAfterFrameStart (called by the save system's player loop each frame): once the player has spawned
	// and no loading screen shows, 70 slow frames start the compensation (vegetation panic) and the shadow panic; the
	// self-disable switch ends them and brings the shadows back.
	[Fact]
	public void SlowFramesAfterSpawningStartPerfWatchCompensation()
	{
		SaveTests.EnsureGameSave(); // installs the player loop that calls PerfWatch
		VRModeManager previous = VRModeManager._instance;
		VRModeManager mode = TestKit.GamepadVRMode();
		object[] kept = TestKit.EnsureTeleportLists();
		PlayerSpawning player = MakeSpawn(false, out PlayerSpawnPoint point);
		ShadowQuality shadows = QualitySettings.shadows;
		QualitySettings.shadows = ShadowQuality.All;
		PerfWatch perf = TestKit.Make<PerfWatch>();
		try
		{
			player.TeleportSpawnAt(point);
			TestKit.Run(0.6f);
			Assert.True(PlayerSpawning.SpawnSucceeded);
			Assert.False(LoadingScreen.instance.screenOnLastFrame);

			for (int i = 0; i < 75 && !VegetationSystem.PerfPanic; i++)
			{
				Thread.Sleep(20);
				EngineLoop.RunFrame();
			}
			Assert.True(VegetationSystem.PerfPanic, "70 frames of 20 ms did not start the compensation");
			Assert.True(PerfWatch.globalPanic);
			Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);

			TestKit.Set(perf, "selfDisable", true);
			EngineLoop.RunFrame();
			Assert.False(VegetationSystem.PerfPanic);
			Assert.False(PerfWatch.globalPanic);
			Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
		}
		finally
		{
			TestKit.Set(perf, "selfDisable", true);
			EngineLoop.RunFrame();
			QualitySettings.shadows = shadows;
			RestoreTeleportLists(kept);
			VRModeManager._instance = previous;
			Destroy(perf, player, point, mode);
		}
	}

	// WhipRope.DoUpdate: the rope's sideways noise is in proportion to its amplitude (three times the amplitude scale
	// gives three times the offset, not nine).
	[Fact]
	public void TheWhipRopesNoiseGrowsInProportionToItsAmplitude()
	{
		WhipRope MakeRope() => TestKit.Make<WhipRope>(r =>
		{
			TestKit.Set(r, "_lineRenderer", r.gameObject.AddComponent<LineRenderer>());
			r.SetEndPoints(new Vector3(0f, 1f, 0f), new Vector3(0f, 1f, 10f));
		});
		WhipRope plain = MakeRope();
		WhipRope strong = MakeRope();
		try
		{
			strong.SetNoiseAmplitudeScale(3f);
			plain.DoUpdate();
			strong.DoUpdate();
			Vector3[] p = TestKit.Get<Vector3[]>(plain.GetComponent<LineRenderer>(), "_positions");
			Vector3[] s = TestKit.Get<Vector3[]>(strong.GetComponent<LineRenderer>(), "_positions");
			Assert.Equal(21, p.Length);
			float largest = 0f;
			for (int i = 0; i < p.Length; i++)
			{
				Vector3 straight = new Vector3(0f, 1f, i * 0.5f);
				Vector3 offset = p[i] - straight;
				largest = Mathf.Max(largest, offset.magnitude);
				Assert.True((s[i] - straight - offset * 3f).magnitude < 1e-4f, "point " + i + ": not three times the plain rope's offset");
			}
			Assert.True(largest > 0.01f, "the plain rope has no noise to compare");
		}
		finally
		{
			Destroy(plain, strong);
		}
	}

	// OptionElementLabel.Refresh(language: true): the header label is translated again from its stored term in the
	// language the player switched to.
	[Fact]
	public void AnOptionsHeaderLabelIsTranslatedAgainWhenTheLanguageChanges()
	{
		string lang = string.IsNullOrEmpty(LocalizationManager.CurrentLanguage) ? "English" : LocalizationManager.CurrentLanguage;
		LocalizationManager.AddTerm("Options/tmends_Audio", lang, "Audio");
		LocalizationManager.AddTerm("Options/tmends_Audio", "tmends-Deutsch", "Ton");
		TextMeshPro labelText = null;
		OptionElementLabel label = TestKit.Make<OptionElementLabel>(l =>
		{
			labelText = new GameObject("label").AddComponent<TextMeshPro>();
			TestKit.Set(l, "labelField", labelText);
		});
		try
		{
			LocalizationManager.CurrentLanguage = lang;
			label.InitLabel("Options/tmends_Audio");
			Assert.Equal("Audio", labelText.text);

			LocalizationManager.CurrentLanguage = "tmends-Deutsch";
			label.Refresh(true);
			Assert.Equal("Ton", labelText.text);
		}
		finally
		{
			LocalizationManager.CurrentLanguage = lang;
			Destroy(label, labelText);
		}
	}
}
