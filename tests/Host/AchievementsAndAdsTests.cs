/*
 * Launches the game with scripted input and checks the log text each launch returns. Achievements
 * are checked across two launches; ads and the more-games button in one longer script.
 */
using Xunit;

/// <summary>Achievements kept by the sign-in service across launches; ads paced by time, and more games from the menu.</summary>
public class AchievementsAndAdsTests : HostTest
{
	[Fact]
	public void AScoreOf50IsReportedAndALaterLaunchReconcilesItFromTheStore()
	{
		// The drag starts the round and the hit ends it, after 40 seconds of play, on a score of
		// 50.
		var first = Launch("wait 10\ndrag 500 1000 520 1000 1\nwait 40\nhit Obstacle\nwait 5\n");
		Assert.Contains("REPORTING STEP Score 50", first);

		// A later launch must drop the score step as already completed and find every achievement.
		var later = Launch("wait 8\n");
		Assert.Contains("ACHIEVEMENTS :: DROPPING Score 50, ALREADY COMPLETED", later);
		Assert.DoesNotContain("COULD NOT FIND", later);
	}

	[Fact]
	public void AGameEndShowsAnInterstitialOnceAMinutePassedAndTheMenuOffersMoreGames()
	{
		FirstLaunch();
		// The 67-second wait before the third play is more than a minute after the second game
		// end, the 6-second wait before the second play is not.
		var shown = Launch(ToMenu + "buttons\npress Main Menu/ClassicMoreGamesButton\n"
			+ "press Main Menu/playButton\nwait 3\nhit Obstacle\nwait 6\npress End Menu/playAgainButton\nwait 3\nhit Obstacle\nwait 67\npress End Menu/playAgainButton\nwait 1\n");

		Assert.Contains("[Main Menu/ClassicMoreGamesButton]", shown);
		Assert.Contains("PublishingSDK: ShowMoreFreeGames", shown);
		// Splitting on the two presses gives three parts: ends[1] runs from the first press to the
		// second, and ends[2] follows the second.
		var ends = shown.Split("> press End Menu/playAgainButton");
		Assert.Equal(3, ends.Length);
		Assert.DoesNotContain("Should show interstital", ends[1]);
		Assert.Contains("AdsManager :: Interstital shown", ends[2]);
	}
}
