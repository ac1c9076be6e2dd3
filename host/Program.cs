// The host: plays the engine's part for the game's scripts. It points the data folder, loads the start-up scenes
// (StartupScene), runs frames until the main menu is open, then presses the menu's buttons, one word a line on
// standard input, running frames after each, until the input ends or the game calls Application.Quit.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	const float FrameTime = 1f / 60f;

	const string Words =
		"new (MainMenu.OnStartNormalGame: new game or continue), exploration (OnStartExplorationMode), " +
		"delete (OnDeleteNormalGame), delete-exploration (OnDeleteExplorationMode), yes / no (the delete panel's buttons), " +
		"options (OnOptions), close (the menu's close button), quit (OnQuit), wait (5 more seconds)";

	public static int Main(string[] args)
	{
		// The data folder: --data PATH, else GAME_DATA_PATH, else a folder under the system temp folder.
		string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--data") dataPath = args[i + 1];
		}
		if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Path.GetTempPath(), "game-host", "persistent");
		Directory.CreateDirectory(dataPath);
		Application.persistentDataPath = dataPath;
		Log("persistentDataPath: " + dataPath);
		Log("saves go under the documents folder: " + Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create));

		StartupScene.Load();
		int code;
		try
		{
			code = Run();
		}
		finally
		{
			Shutdown();
		}
		return code;
	}

	static int Run()
	{
		// Until the main menu is open; with a saved scene configuration in the default save slot, the start goes on
		// into the saved game (OLSceneManager.LoadSavedSceneConfiguration) without the menu.
		bool started = RunUntil(() => MainMenu.MainMenuOpen || (SceneManager.GetSceneByName(StartupScene.GameScene).isLoaded && PlayerSpawning.SpawnSucceeded), 120f);
		if (!started)
		{
			Log(Application.quitRequested ? "Application.Quit before the main menu opened" : "the main menu did not open");
			return Application.quitRequested ? 0 : 1;
		}
		Log((MainMenu.MainMenuOpen ? "main menu open" : "the start continued the saved game") + " at frame " + Time.frameCount + "; scenes: " + LoadedScenes());
		Log("words: " + Words);

		string line;
		while (!Application.quitRequested && (line = Console.In.ReadLine()) != null)
		{
			string word = line.Trim().ToLowerInvariant();
			if (word.Length == 0 || word.StartsWith("#")) continue;
			Log("> " + word);
			if (!Press(word)) continue;
			if (word == "new" || word == "exploration")
			{
				// Until the menu's reload has loaded the game scene and finished (QuitToMainMenu.quitting goes false).
				RunUntil(() => SceneManager.GetSceneByName(StartupScene.GameScene).isLoaded && !QuitToMainMenu.instance.quitting, 60f);
			}
			RunUntil(() => false, 5f);
			Log("frame " + Time.frameCount + "; scenes: " + LoadedScenes() + (MainMenu.MainMenuOpen ? "; main menu open" : "") + (PlayerInventoryUI.instance != null && PlayerInventoryUI.instance.IsRootOpen ? "; menu panel open" : ""));
		}
		Log(Application.quitRequested ? "Application.Quit: the run ends" : "end of input: the run ends");
		return 0;
	}

	// Presses a main menu button (or the delete panel's or the menu root's) as the scene's UI would.
	static bool Press(string word)
	{
		MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
		DeleteSaveUIPanel deletePanel = UnityEngine.Object.FindObjectOfType<DeleteSaveUIPanel>();
		switch (word)
		{
			case "new":
				return menu != null ? Do(menu.OnStartNormalGame) : NoMenu();
			case "exploration":
				return menu != null ? Do(menu.OnStartExplorationMode) : NoMenu();
			case "delete":
				return menu != null ? Do(menu.OnDeleteNormalGame) : NoMenu();
			case "delete-exploration":
				return menu != null ? Do(menu.OnDeleteExplorationMode) : NoMenu();
			case "options":
				return menu != null ? Do(menu.OnOptions) : NoMenu();
			case "quit":
				return menu != null ? Do(menu.OnQuit) : NoMenu();
			case "yes":
			case "no":
				if (deletePanel == null || !deletePanel.open)
				{
					Log("the delete panel is not open");
					return false;
				}
				return Do(word == "yes" ? deletePanel.OnYes : deletePanel.OnNo);
			case "close":
				// The close button sends the menu root its CLOSE command (1).
				return Do(() => ((IExecInt)PlayerInventoryUI.instance.myRoot).Execute(1));
			case "wait":
				return true;
			default:
				Log("unknown word; words: " + Words);
				return false;
		}
	}

	static bool Do(Action press)
	{
		try { press(); }
		catch (Exception e) { Debug.LogException(e); }
		return true;
	}

	static bool NoMenu()
	{
		Log("the main menu is not loaded");
		return false;
	}

	// What the engine does when the player quits: OnApplicationQuit to every object (the loaded scenes' and those kept
	// with DontDestroyOnLoad, reached through the game's Updater), then every object is destroyed (OnDisable, OnDestroy).
	static void Shutdown()
	{
		var scenes = new System.Collections.Generic.List<Scene> { Updater.instance.gameObject.scene };
		foreach (string name in new[] { StartupScene.PreStartupScene, StartupScene.Startup, StartupScene.MainMenuScene, StartupScene.GameScene })
		{
			scenes.Add(SceneManager.GetSceneByName(name));
		}
		foreach (Scene scene in scenes)
		{
			if (!scene.isLoaded) continue;
			foreach (GameObject root in scene.GetRootGameObjects()) SendToAll(root.transform, "OnApplicationQuit");
		}
		EngineLoop.Reset();
	}

	static void SendToAll(Transform t, string message)
	{
		if (t == null) return;
		t.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		foreach (Transform child in t) SendToAll(child, message);
	}

	// Runs frames until the condition holds (true) or the game time runs out or the game quits (false).
	static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int i = 0; i < (int)(seconds / FrameTime); i++)
		{
			if (Application.quitRequested) return false;
			EngineLoop.RunFrame(FrameTime);
			if (done()) return true;
		}
		return false;
	}

	static string LoadedScenes()
	{
		string list = "";
		foreach (string name in new[] { StartupScene.PreStartupScene, StartupScene.Startup, StartupScene.MainMenuScene, StartupScene.GameScene })
		{
			if (SceneManager.GetSceneByName(name).isLoaded) list += (list.Length > 0 ? ", " : "") + name;
		}
		return list;
	}

	static void Log(string message) => Console.WriteLine("[host] " + message);
}
