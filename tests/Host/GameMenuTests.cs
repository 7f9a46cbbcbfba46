using System.Linq;
using telvivik.fluffyfall.data;
using Xunit;

/// <summary>The in-game menu: pause (by its button, the back key or the app going to the background), resume, restart, quit to the main menu.</summary>
public class GameMenuTests : HostTest
{
	[Fact]
	public void PauseHoldsTheRoundSavesChangedSettingsOnlyAndRestartAndQuitLeaveIt()
	{
		FirstLaunch();

		var shown = Launch(ToMenu + "press Main Menu/playButton\nwait 5\ndrag 500 1000 520 1000 1\nwait 2\n"
			+ "press Game UI/pauseButton\nstate\nwait 2\nstate\npress Game UI/unpauseButton\nwait 2\nstate\n"
			+ "back\npress musicButton/button\nback\nwait 2\n"
			+ "press Game UI/pauseButton\npress Game UI/restartButton\nwait 1\nstate\ndrag 500 1000 520 1000 1\nwait 2\n"
			+ "pause\nresume\nstate\npress Game UI/quitButton\nwait 3\nstate\n");

		var states = shown.Split('\n').Where(l => l.StartsWith("  state ")).ToArray();
		Assert.Contains("screens: GameMenuController, PauseScreenController", states[0]);
		Assert.Equal(states[0], states[1]);
		Assert.DoesNotContain("PauseScreenController", states[2]);
		Assert.NotEqual(Height(states[1]), Height(states[2]));
		Assert.True(Height(states[3]) > Height(states[2]), states[3]);
		Assert.Contains("screens: GameMenuController, PauseScreenController", states[4]);
		Assert.StartsWith("  state Main; scene UI; screens: MainMenuController", states[5]);

		// The pause screen saves the settings when one was changed, not on every resume.
		int changed = shown.IndexOf("> press musicButton/button");
		Assert.DoesNotContain("GLOBAL SAVED ON PAUSE EXIT", shown.Substring(0, changed));
		Assert.Contains("GLOBAL SAVED ON PAUSE EXIT", shown.Substring(changed));
		Assert.Equal(Settings.SoundLevel.high, SavedGlobal().settings.MusicLevel);
	}

	/// <summary>The fluffy's height in a state line: "fluffy at (x, y, z)".</summary>
	static float Height(string state)
	{
		var at = state.Substring(state.IndexOf("fluffy at (") + 11).Split(',');
		return float.Parse(at[1], System.Globalization.CultureInfo.InvariantCulture);
	}
}
