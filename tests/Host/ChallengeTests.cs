using Xunit;

/// <summary>The daily challenge offered at the start of a round.</summary>
public class ChallengeTests : HostTest
{
	[Fact]
	public void AnAcceptedChallengeFailedIsRetriedByAnAdAndWonForItsFluffy()
	{
		// The first challenge is offered from the fourth game on; its one life goes on the first try.
		FirstLaunch();
		int skins = SavedGame().skins.Count;

		var shown = Launch(ToMenu + Round("Main Menu/playButton", 3) + "press End Menu/playAgainButton\nwait 1\npress challengeHUD/button\nwait 2\n"
			+ "drag 500 1000 520 1000 1\nwait 3\nhit Saw\nwait 3\npress challengeHUD/retryButton\nwait 3\n"
			+ "drag 500 1000 520 1000 1\nwait 20\ntexts\n");

		Assert.Contains("STARTING CHALLENGE GAMEPLAY First", shown);
		Assert.Contains("Analytics: Pointcut [Pointcut, challenge_retry], [Triggered, True], [Video skipped, False]", shown);
		Assert.Contains("Analytics: Challenge [Name, First], [Button display, 2], [first step tries count, 2], [tries count, 2], [ads count, 1], [success count, 1]", shown);
		Assert.Contains("fluffyName:   Purple", shown);
		Assert.Equal(skins + 1, SavedGame().skins.Count);
	}
}
