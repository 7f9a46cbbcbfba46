using telvivik.fluffyfall.data;
using Xunit;

/// <summary>A first launch and a later one, as a player starts them.</summary>
public class HostTests : HostTest
{
	[Fact]
	public void StartWithTheFtueDoneReachesTheMainMenu()
	{
		Launch("wait 8\n");
		SavedGlobal(global => global.FTUEStep = GlobalData.FTUEStep.GatchaDone);

		// The daily reward is due on a later day: claimed, then the menu shows.
		var shown = Launch(ToMenu + "state\n");

		Assert.Contains("REWARD CLAIMED", shown);
		Assert.Contains("state Main;", shown);
		Assert.Contains("MainMenuController", shown);
	}

	[Fact]
	public void TheReadmeFirstLaunchWinsTheFtueGatchaAndReachesTheMainMenu()
	{
		var shown = FirstLaunch();

		Assert.Contains("SAVE FTUE DONE", shown);
		// The spin's fixed slot shows the 100 G it credits; with the calendar's 20 G, the session won 120 G.
		Assert.Contains("Show reward screen g100", shown);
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
