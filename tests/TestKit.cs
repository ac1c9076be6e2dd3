using System;
using System.Reflection;
using UnityEngine;

// Test helpers: build objects as a scene would (serialized fields filled before Awake) and run frames.
// The engine is one shared world for all tests: never call EngineLoop.Reset (the game's own singletons keep their state).
public static class TestKit
{
	// Saves (under the user's documents folder) and options (under persistentDataPath) go to a fresh temp folder.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Init()
	{
		string home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
		Application.persistentDataPath = home;
	}

	// Creates an inactive GameObject with the component, lets `fill` set its serialized fields, then activates it
	// (Awake, OnEnable; Start on the next frame), as a scene load would.
	public static T Make<T>(Action<T> fill = null, string name = null, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name ?? typeof(T).Name);
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent, false);
		T c = go.AddComponent<T>();
		fill?.Invoke(c);
		go.SetActive(true);
		return c;
	}

	// Sets a field (public or not, on the type or a base) by name, as the scene's serialized data would.
	public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

	public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

	static FieldInfo Field(Type t, string name)
	{
		for (; t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null) return f;
		}
		throw new MissingFieldException(name);
	}

	// Runs frames until `seconds` of game time have passed.
	public static void Run(float seconds)
	{
		float end = Time.time + seconds;
		while (Time.time < end) EngineLoop.RunFrame();
	}

	// PlayerTeleport's static immobilising lists are made by its Awake (the player rig's teleport tool); set here as
	// that Awake sets them when no rig is built. Returns what was there, for a test that puts it back.
	public static readonly string[] TeleportLists = { "immobilizingObjects", "fullyImmobilizingObjects", "spawnImmobilizingObjects", "cageObjects" };

	public static object[] EnsureTeleportLists()
	{
		var kept = new object[TeleportLists.Length];
		for (int i = 0; i < TeleportLists.Length; i++)
		{
			FieldInfo f = typeof(PlayerTeleport).GetField(TeleportLists[i], BindingFlags.Static | BindingFlags.NonPublic);
			kept[i] = f.GetValue(null);
			if (kept[i] == null) f.SetValue(null, new System.Collections.Generic.List<object>());
		}
		return kept;
	}

	public static void RestoreTeleportLists(object[] kept)
	{
		for (int i = 0; i < TeleportLists.Length; i++)
			typeof(PlayerTeleport).GetField(TeleportLists[i], BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, kept[i]);
	}

	// The player rig's VRModeManager as far as these jobs read it: gamepad mode and, when given, an active config whose
	// camera is the player's. Kept inactive so its device detection and Update stay out.
	public static VRModeManager GamepadVRMode(Camera cam = null)
	{
		GameObject go = new GameObject("VRModeManager");
		go.SetActive(false);
		VRModeManager mode = go.AddComponent<VRModeManager>();
		Set(mode, "leftHandChildren", new GameObject("LeftHandChildren").transform);
		Set(mode, "rightHandChildren", new GameObject("RightHandChildren").transform);
		mode.SetControllerMode(VRModeManager.ControllerModes.GAMEPADFPS);
		if (cam != null)
			typeof(VRModeManager).GetProperty("ActiveConfig").SetValue(mode, new VRModeManager.VRConfig { camera = cam });
		VRModeManager._instance = mode;
		return mode;
	}

	// The loading screen as the startup scene holds it: its UI and the transform it places.
	public static LoadingScreen MakeLoadingScreen() => Make<LoadingScreen>(l =>
	{
		Set(l, "loadingScreenUI", new GameObject("loading ui"));
		Set(l, "positionTransform", l.transform);
	});

	// Puts back a static property, such as a singleton's instance, whose setter may be private.
	public static void SetStatic(Type type, string property, object value) => type.GetProperty(property).SetValue(null, value);
}
