using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Play screens as a player reaches them: the revive offer, the lucky cards and the lucky wheel.</summary>
public class PlayTests : HostTest
{
	const string Round = "wait 5\ndrag 500 1000 520 1000 1\nwait 1\nhit Obstacle\nwait 5\n";

	[Fact]
	public void ARevivedRoundGoesOnScoringAndIsNotRevivedTwice()
	{
		// The first game dies past the revive score; the revived fluffy waits for a touch, then falls back to where it died.
		var shown = Launch("wait 10\ndrag 500 1000 520 1000 1\nwait 10\nhit Obstacle\nwait 2\ntexts\npress Revive/reviveButton\nwait 5\ndrag 500 1000 540 1000 1\nwait 12\nhit Obstacle\nwait 3\n");

		var offered = shown.Substring(0, shown.IndexOf("> press Revive/reviveButton"));
		var revived = shown.Substring(offered.Length);
		Assert.Contains("SHOW REVIVE", offered);
		Assert.Contains("REVIVE AD CALLBACK, REWARD IS True", revived);
		Assert.Contains("SHOW END GAME", revived);
		Assert.DoesNotContain("SHOW REVIVE", revived);
		int atDeath = Regex.Matches(offered, @"scoreText: (\d+)").Max(m => int.Parse(m.Groups[1].Value));
		Assert.True(int.Parse(Regex.Match(revived, @"Analytics: Game \[Time, [^\]]*\], \[Score, (\d+)\]").Groups[1].Value) > atDeath, revived);
	}

	[Fact]
	public void ALuckyCardGivesItsGoldOnceAndASecondPickNothing()
	{
		var before = int.Parse(Regex.Match(FirstLaunch(), @"Session .*\[Gold remaining, (\d+)\]").Groups[1].Value);

		// The third end screen of a later launch offers EARN GOLD: an ad, then the cards.
		var shown = Launch("wait 8\npress Main Menu/playButton\n" + Round + "press End Menu/playAgainButton\n" + Round + "press End Menu/playAgainButton\n" + Round
			+ "press mainBigButton/button\nwait 3\npress Lucky Cards/Card 2\nwait 0.3\ntexts\npress Lucky Cards/Card 3\nwait 3\npress winReward/okButton\nwait 2\n");

		// The picked card turns first and shows its gold; the second pick comes while the others turn.
		int gold = int.Parse(Regex.Match(shown, @"\n  Gold: (\d+) G").Groups[1].Value);
		Assert.Equal(gold.ToString(), Assert.Single(Regex.Matches(shown, @"Analytics: Cards \[Gold won, (\d+)\]")).Groups[1].Value);
		Assert.Matches(@"Show reward screen g?" + gold + @"\s", shown);
		Assert.Contains("[Gold won, " + gold + "], [Gold spent, 0], [Gold remaining, " + (before + gold) + "]", shown);
	}
}
