using System.Linq;
using Xunit;

/// <summary>The rate-me prompt, on after a record's screen once enough games were played since the last prompt.</summary>
public class RateMeTests : HostTest
{
	const string Buttons = "press bestScore/okButton\nwait 2\nbuttons\n";

	[Fact]
	public void ThePromptWaitsForTheConfiguredGamesAndNeverComesBackOnceRated()
	{
		// The first launch's two games count; each round here beats the best score.
		FirstLaunch();
		string Remote(int games) => "{ \"RateMeRemoteData\": \"{\\\"RateMeActivated\\\": true, \\\"GamesBetweenTwoRateMe\\\": " + games + "}\" }";

		var shown = Launch(ToMenu + Round("Main Menu/playButton", 14) + Buttons + Round("End Menu/playAgainButton", 18) + Buttons
			+ "press rateMe/storeButton\nwait 1\nbuttons\n", "", Remote(4));
		var later = Launch(ToMenu + Round("Main Menu/playButton", 22) + Buttons, "", Remote(1));

		var lists = shown.Split("> buttons").Skip(1).Append(later.Split("> buttons").Last()).ToArray();
		Assert.DoesNotContain("[rateMe/storeButton]", lists[0]);
		Assert.Contains("[rateMe/storeButton]", lists[1]);
		Assert.DoesNotContain("[rateMe/storeButton]", lists[2]);
		Assert.DoesNotContain("[rateMe/storeButton]", lists[3]);
	}
}
