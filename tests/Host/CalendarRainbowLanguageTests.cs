/*
 * Runs scripted launches after a finished first launch and checks the log text for the reward
 * calendar, rainbow days and the language setting. Rainbow days come from remote data holding a
 * crontab rule; one test builds the rule from yesterday's weekday.
 */
using Xunit;

/// <summary>The reward calendar, rainbow day and the language, played from a finished first launch.</summary>
public class CalendarRainbowLanguageTests : HostTest
{
	[Fact]
	public void TheMenuCalendarPaysNothingMoreOnTheDayOfAClaim()
	{
		FirstLaunch();

		// The calendar is claimed on the same day as the first launch.
		var shown = Launch("wait 8\npress Main Menu/calendarButton\nwait 2\nbuttons\npress Calendar/Claim\nwait 3\nstate\n");

		Assert.Contains("[Calendar/Claim] OK", shown);
		Assert.DoesNotContain("REWARD CLAIMED", shown);
		Assert.Contains("state Main; scene UI; screens: MainMenuController", shown);
		// The gold won on the calendar claim is 0.
		Assert.Contains("[Gold won, 0]", shown);
	}

	[Fact]
	public void ARainbowDayDoublesTheShinyChanceAndShowsItsPopupOnTheFirstMenuOfTheDay()
	{
		// Every day at midnight: today is a rainbow day.
		var remote = "{ \"RainbowDaysRemoteData\": \"{\\\"RainbowCrontab\\\": \\\"0 0 * * *\\\"}\" }";

		// The same remote data is passed to the first launch and the later one.
		var first = FirstLaunch(remote);
		var later = Launch("wait 8\nbuttons\npress Main Menu/gatchaButton\nwait 3\ntexts\npress Rainbow Button/button\nwait 1\nbuttons\n", "", remote);

		Assert.Contains("[mainBigButton/button] RAINBOW GATCHA | Shiny chance x2", first);
		Assert.Contains("[rainbowDayPopup/dialogOk] Rainbow day!", first);
		// The log is cut at the gatcha press: before it, no rainbow popup; after it, the
		// end-of-day countdown.
		var gatcha = later.IndexOf("> press Main Menu/gatchaButton");
		Assert.DoesNotContain("[rainbowDayPopup/dialogOk]", later.Substring(0, gatcha));
		Assert.Contains("text: Rainbow day ends in ", later.Substring(gatcha));
		Assert.Contains("[rainbowDayPopup/dialogOk] Rainbow day!", later.Substring(later.IndexOf("> press Rainbow Button")));
	}

	[Fact]
	public void ARuleFiringOnYesterdaysWeekdayCountsDownToItsNextWeek()
	{
		// Every minute of yesterday's weekday: yesterday was one, the next is six days from today.
		var remote = "{ \"RainbowDaysRemoteData\": \"{\\\"RainbowCrontab\\\": \\\"* * * * " + (int)System.DateTime.Now.AddDays(-1).DayOfWeek + "\\\"}\" }";
		// A launch without the rule, then the FTUE step set to GatchaDone in the saved global
		// data.
		Launch("wait 8\n");
		SavedGlobal(global => global.FTUEStep = telvivik.fluffyfall.data.GlobalData.FTUEStep.GatchaDone);

		var shown = Launch(ToMenu + "press Main Menu/gatchaButton\nwait 3\ntexts\n", "", remote);

		// With yesterday as the only weekday in the rule, the next one is 6 days away.
		Assert.Contains("text: Next rainbow day in 6 days", shown);
	}

	[Fact]
	public void ALanguageChosenInTheSettingsShowsOnTheMenu()
	{
		FirstLaunch();

		var shown = Launch("wait 8\npress Main Menu/settingsButton\nwait 1\npress languageButton/button\nwait 1\npress Settings/backButton\nwait 1\ntexts\n");

		// One press of the language button, then back, must show the menu's labels in German.
		Assert.Contains("playButton: SPIELEN", shown);
		Assert.Contains("settingsButton: EINSTELLUNGEN", shown);
	}
}
