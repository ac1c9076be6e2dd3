using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The start and the main menu, as the host runs them: in a process of their own, so that the game's singletons
// start fresh and the shared test world is left alone.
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
}
