using System.Diagnostics;
using System.IO;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall.data;
using Xunit;

/// <summary>The program as a player starts it: a process of its own on a save folder, fed typed commands.</summary>
public class HostTests : EngineTest
{
	string Launch(string commands)
	{
		var start = new ProcessStartInfo("dotnet", "Host.dll --save " + dataPath)
		{
			WorkingDirectory = System.AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		using (var host = Process.Start(start))
		{
			var errors = host.StandardError.ReadToEndAsync();
			host.StandardInput.Write(commands);
			host.StandardInput.Close();
			var shown = host.StandardOutput.ReadToEnd() + errors.Result;
			host.WaitForExit();
			Assert.True(host.ExitCode == 0, shown);
			return shown;
		}
	}

	[Fact]
	public void FreshStartRunsTheSplashAndTheIntroIntoTheFirstGame()
	{
		var shown = Launch("wait 8\nstate\n");

		Assert.Contains("CHANGED STATE FROM LOADSAVE TO INITIAP", shown);
		Assert.Contains("state Game;", shown);
	}

	[Fact]
	public void StartWithTheFtueDoneReachesTheMainMenu()
	{
		Launch("wait 8\n");
		var saver = new BinaryFileSaver<GlobalData.Content>();
		saver.Load(AgentManager.GetAgent(), "global_data", (ok, global) =>
		{
			global.FTUEStep = GlobalData.FTUEStep.GatchaDone;
			saver.Save(AgentManager.GetAgent(), "global_data", global, _ => { });
		});

		// The daily reward is due on a later day: claimed, then the menu shows.
		var shown = Launch("wait 8\npress Calendar/Claim\nwait 1\npress winReward/okButton\nwait 1\nstate\n");

		Assert.Contains("REWARD CLAIMED", shown);
		Assert.Contains("state Main;", shown);
		Assert.Contains("MainMenuController", shown);
	}

	[Fact]
	public void TheReadmeFirstLaunchWinsTheFtueGatchaAndReachesTheMainMenu()
	{
		var shown = Launch(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Source()), "../../host/ftue.txt")));

		Assert.Contains("SAVE FTUE DONE", shown);
		Assert.Contains("[Turnaround/quitButton]", shown);
		Assert.Contains("state Main; scene UI; screens: MainMenuController", shown);
	}

	static string Source([System.Runtime.CompilerServices.CallerFilePath] string path = null) { return path; }

	[Fact]
	public void SuspendWritesTheSave()
	{
		var shown = Launch("wait 8\npause\n");

		Assert.Contains("SAVED GAME ON  APPLICATION SUSPEND : True", shown.Substring(shown.IndexOf("> pause")));
	}
}
