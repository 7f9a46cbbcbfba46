/*
 * Plays two rounds after a first launch, a 14-second one hitting a laser and a 3-second one
 * hitting a saw, then matches each analytics event to its end screen's score and checks that the
 * save keeps only the first, higher score.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>What a round sends and keeps: its analytics event and the best score.</summary>
public class RoundTests : HostTest
{
	[Fact]
	public void EachRoundSendsItsScoreDeathAndFluffyAndOnlyABeatenBestScoreIsKept()
	{
		// The first launch's best is its second game's score.
		FirstLaunch();

		var shown = Launch(ToMenu + Round("Main Menu/playButton", 14, "Laser") + "press bestScore/okButton\nwait 1\ntexts\n"
			+ Round("End Menu/playAgainButton", 3, "Saw") + "texts\n");

		var games = Regex.Matches(shown, @"Analytics: Game \[Time, [^\]]*\], \[Score, (\d+)\], \[Death type, (\w+)\], \[Fluffy, (\w+)\]").Select(m => m.Groups).ToArray();
		// Splitting on the texts command leaves one chunk per end screen, each holding that
		// round's scoreText.
		var scores = shown.Split("> texts").Skip(1).Select(t => Regex.Match(t, @"\n  scoreText: (\d+)").Groups[1].Value).ToArray();
		Assert.Equal(new[] { "Laser", "Saw" }, games.Select(g => g[2].Value));
		Assert.Equal(new[] { "Blue", "Blue" }, games.Select(g => g[3].Value));
		Assert.Equal(scores[0], games[0][1].Value);
		Assert.Equal(scores[1], games[1][1].Value);
		Assert.True(int.Parse(scores[1]) < int.Parse(scores[0]));

		Assert.Equal(int.Parse(scores[0]), SavedGame().bestScore);
		Assert.Equal(2, Regex.Matches(shown, "DATA MANAGER :: SCORE REPORTED True").Count);
	}
}
