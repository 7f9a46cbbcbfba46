using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The end screen's offers.</summary>
public class EndScreenTests : HostTest
{
	[Fact]
	public void ASecondRoundWithoutTheMissionDoneOffersToSwitchItByAnAd()
	{
		// Two short rounds complete none of the first missions (20 points, 10 gold, 500 meters); the free spin is not due again yet.
		FirstLaunch();

		var shown = Launch(ToMenu + Round("Main Menu/playButton", 3, "Saw") + Round("End Menu/playAgainButton", 3, "Saw")
			+ "buttons\npress mainBigButton/button\nwait 3\nbuttons\n");

		var lists = shown.Split("> buttons").Skip(1).ToArray();
		var missions = lists.Select(l => Regex.Match(l, @"\[(main|secondary)MissionBigButton/button\] (.*)").Groups[2].Value).ToArray();
		Assert.Contains("[mainBigButton/button] SWITCH MISSION", lists[0]);
		Assert.Contains("Analytics: Pointcut [Pointcut, endgame_replace_mission], [Triggered, True], [Video skipped, False]", shown);
		Assert.NotEqual("", missions[1]);
		Assert.NotEqual(missions[0], missions[1]);
	}
}
