using System;
using System.Diagnostics;
using System.IO;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall.data;
using Xunit;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

/// <summary>
/// The program as a player starts it: a process of its own on the test's save folder, fed typed commands;
/// later launches on the save an earlier one left, the remote config they run with, and what they saved.
/// </summary>
public abstract class HostTest : EngineTest
{
	/// <summary>The start up to the main menu, the calendar's reward claimed where one is due.</summary>
	protected const string ToMenu = "wait 8\npress Calendar/Claim\nwait 1\npress winReward/okButton\nwait 1\n";

	/// <summary>A round started by the button: the fluffy steered, falling for the seconds given, then hitting an obstacle of the tag; the end screen comes (a revive offer is let pass).</summary>
	protected static string Round(string play, int seconds, string tag = "Obstacle")
	{
		return "press " + play + "\nwait 5\ndrag 500 1000 520 1000 1\nwait " + seconds + "\nhit " + tag + "\nwait 8\n";
	}

	/// <summary>Plays the commands in a launch whose remote config (GAME_REMOTE_SETTINGS), if given, holds the models as JSON by model name.</summary>
	protected string Launch(string commands, string options = "", string remote = null)
	{
		var start = new ProcessStartInfo("dotnet", "Host.dll --save " + dataPath + " " + options)
		{
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		if (remote != null)
		{
			start.Environment["GAME_REMOTE_SETTINGS"] = Path.Combine(dataPath, "remote.json");
			File.WriteAllText(start.Environment["GAME_REMOTE_SETTINGS"], remote);
		}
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

	/// <summary>
	/// README's whole first launch (host/ftue.txt): ends in a game started from the main menu. The FTUE gatcha's
	/// fluffy, drawn at random, is taken back, so that no attribute of the whole collection (free retries, gold
	/// value) changes the later launches.
	/// </summary>
	protected string FirstLaunch(string remote = null)
	{
		var shown = Launch(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Source()), "../../host/ftue.txt")), "", remote);
		SavedGame(save => save.skins.RemoveAll(s => s.skinId != save.currentSkinId));
		return shown;
	}

	static string Source([System.Runtime.CompilerServices.CallerFilePath] string path = null) { return path; }

	/// <summary>The global save as the last launch left it, changed and saved again where a change is given.</summary>
	protected GlobalData.Content SavedGlobal(Action<GlobalData.Content> change = null) { return Saved(new BinaryFileSaver<GlobalData.Content>(), "global_data", change); }

	/// <summary>The game save as the last launch left it, changed and saved again where a change is given.</summary>
	protected Save.Content SavedGame(Action<Save.Content> change = null) { return Saved(new EncryptedJsonFileSaver<Save.Content>(), "save_data1_0_13", change); }

	static T Saved<T>(Saver<T> saver, string name, Action<T> change) where T : new()
	{
		T saved = default;
		saver.Load(AgentManager.GetAgent(), name, (ok, content) => saved = content);
		if (change != null) { change(saved); saver.Save(AgentManager.GetAgent(), name, saved, _ => { }); }
		return saved;
	}
}
