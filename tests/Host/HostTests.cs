using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall.data;
using Xunit;

/// <summary>A first launch and a later one, as a player starts them.</summary>
public class HostTests : HostTest
{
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
		var shown = FirstLaunch();

		Assert.Contains("SAVE FTUE DONE", shown);
		Assert.Contains("[Gold won, 120], [Gold spent, 100], [Gold remaining, 20]", shown);
		Assert.Contains("[Turnaround/quitButton]", shown);
		Assert.Contains("state Main; scene UI; screens: MainMenuController", shown);
	}

	[Fact]
	public void SuspendWritesTheSave()
	{
		var shown = Launch("wait 8\npause\n");

		Assert.Contains("SAVED GAME ON  APPLICATION SUSPEND : True", shown.Substring(shown.IndexOf("> pause")));
	}
}
