using System;
using System.IO;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall.data;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

/// <summary>Later launches on the save an earlier one left (most often README's first launch): the main menu, rounds from it, the remote config they run with, and what they saved.</summary>
public abstract class LaterLaunchTest : HostTest
{
	/// <summary>The start up to the main menu, the calendar's reward claimed where one is due.</summary>
	protected const string ToMenu = "wait 8\npress Calendar/Claim\nwait 1\npress winReward/okButton\nwait 1\n";

	/// <summary>A round started by the button: the fluffy steered, falling for the seconds given, then hitting an obstacle of the tag; the end screen comes (a revive offer is let pass).</summary>
	protected static string Round(string play, int seconds, string tag = "Obstacle")
	{
		return "press " + play + "\nwait 5\ndrag 500 1000 520 1000 1\nwait " + seconds + "\nhit " + tag + "\nwait 8\n";
	}

	/// <summary>A later launch whose remote config (GAME_REMOTE_SETTINGS) holds the models given, as JSON by model name.</summary>
	protected string Launch(string commands, string remote, string options)
	{
		string file = Path.Combine(dataPath, "remote.json");
		File.WriteAllText(file, remote);
		Environment.SetEnvironmentVariable("GAME_REMOTE_SETTINGS", file);
		try { return Launch(commands, options); }
		finally { Environment.SetEnvironmentVariable("GAME_REMOTE_SETTINGS", null); }
	}

	protected GlobalData.Content SavedGlobal()
	{
		GlobalData.Content saved = null;
		new BinaryFileSaver<GlobalData.Content>().Load(AgentManager.GetAgent(), "global_data", (ok, global) => saved = global);
		return saved;
	}

	protected Save.Content SavedGame()
	{
		Save.Content saved = null;
		new EncryptedJsonFileSaver<Save.Content>().Load(AgentManager.GetAgent(), "save_data1_0_13", (ok, game) => saved = game);
		return saved;
	}
}
