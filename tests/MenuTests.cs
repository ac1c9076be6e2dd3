using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

// The start and the main menu, as the host runs them: in a process of their own, so that the game's singletons
// start fresh and the shared test world is left alone; the loading screen between them and the game, in process.
public class MenuTests
{
	static (int code, string output, string errors) RunHost(string input)
	{
		string dir = Path.GetDirectoryName(typeof(MenuTests).Assembly.Location);
		string host = Path.GetFullPath(Path.Combine(dir, "..", "..", "..", "..", "host", "bin",
			Path.GetFileName(Path.GetDirectoryName(dir)), Path.GetFileName(dir), "Host.dll"));
		string home = Path.Combine(Path.GetTempPath(), "game-menu-test-" + Guid.NewGuid().ToString("N"));
		var start = new ProcessStartInfo("dotnet", "\"" + host + "\" --data \"" + Path.Combine(home, "data") + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		start.Environment["HOME"] = home;
		using (Process p = Process.Start(start))
		{
			var errors = p.StandardError.ReadToEndAsync();
			p.StandardInput.Write(input);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000), "the host did not end");
			return (p.ExitCode, output, errors.Result);
		}
	}

	[Fact]
	public void TheStartOpensTheMainMenuANewGameLoadsTheGameSceneAndQuitEndsTheRun()
	{
		var (code, output, errors) = RunHost("options\nclose\nnew\n");
		Assert.Equal(0, code);
		Assert.Contains("[host] main menu open at frame", output);
		Assert.Contains("ExtraStartup.Start()", output);
		Assert.Contains("scenes: startup, game", output);
		Assert.DoesNotContain("Exception", errors);

		(code, output, errors) = RunHost("quit\nnew\n");
		Assert.Equal(0, code);
		Assert.Contains("Application.Quit: the run ends", output);
		Assert.DoesNotContain("scenes: startup, game", output);
	}

	// The loading screen between the menu and the game (LoadingScreen.ShowInternal), in the shared world: shown
	// again while it hides (a new game chosen a few frames after the menu came back from a quit) and hidden, it gives
	// game time back.
	[Fact]
	public void GameTimeRunsAgainAfterTheLoadingScreenIsShownAgainWhileItHides()
	{
		Camera cam = TestKit.Make<Camera>(c => c.gameObject.tag = "MainCamera");
		VRModeManager previousMode = VRModeManager._instance;
		VRModeManager mode = TestKit.GamepadVRMode();
		LoadingScreen kept = LoadingScreen.instance;
		LoadingScreen screen = TestKit.MakeLoadingScreen();
		object quit = new object(), newGame = new object();
		try
		{
			LoadingScreen.ShowLoadingScreen(quit);
			LoadingScreen.HideLoadingScreen(quit);
			EngineLoop.RunFrames(3);
			LoadingScreen.ShowLoadingScreen(newGame);
			Assert.Equal(0f, TimeManager.instance.timeScale);
			LoadingScreen.HideLoadingScreen(newGame);
			EngineLoop.RunFrames(40);
			Assert.Equal(1f, TimeManager.instance.timeScale);
		}
		finally
		{
			TimeManager.instance.RemoveMod(screen);
			TimeManager.instance.RemoveMod(screen); // both, should a failed run have left two
			UnityEngine.Object.Destroy(screen.gameObject);
			UnityEngine.Object.Destroy(cam.gameObject);
			UnityEngine.Object.Destroy(mode.gameObject);
			VRModeManager._instance = previousMode;
			EngineLoop.RunFrame();
			if (kept != null) TestKit.SetStatic(typeof(LoadingScreen), "instance", kept);
		}
	}
}
