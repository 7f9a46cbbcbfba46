using System;
using System.Globalization;
using Xunit;

/// <summary>The bundle popup the main menu shows, and its purchase.</summary>
public class BundlesTests : HostTest
{
	[Fact]
	public void TheMenuShowsAnEligibleBundleOnceASessionAndAnUnpaidPurchaseGivesNothing()
	{
		FirstLaunch();
		var before = SavedGame();
		// The starter bundle is on from the third game on, its end ten days away; the gold bundle has no config.
		string end = DateTime.Now.AddDays(10).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
		string remote = "{ \"BundlesRemoteConfig\": \"{\\\"bundles\\\": [{\\\"bundleId\\\": \\\"bundle_starter\\\", \\\"act\\\": true, \\\"sOPS\\\": true, \\\"minNGD\\\": 3, \\\"f\\\": 0, \\\"bSD\\\": \\\"01/01/2020\\\", \\\"bED\\\": \\\"" + end + "\\\"}]}\" }";

		// Two games played: the menu shows no bundle. A third, then back to the menu: the popup; then the menu again.
		var shown = Launch(ToMenu + Round("Main Menu/playButton", 3) + "press End Menu/backButton\nwait 3\ntexts\n"
			+ "press Bundle/buyButton\nwait 2\npress popupTemplate(Clone)/dialogOk\nwait 1\npress Bundle/closeButton\nwait 1\n"
			+ "press Main Menu/playButton\nwait 5\ndrag 500 1000 520 1000 1\npress Game UI/pauseButton\npress Game UI/quitButton\nwait 3\n", "", remote);

		Assert.Contains("BUNDLES SERVICE :: INSPECTING BUNDLE Gold\nLog: [DEBUG] BUNDLES SERVICE :: REJECTING : NO CONFIG", shown);
		int third = shown.IndexOf("> press End Menu/backButton"), again = shown.LastIndexOf("> press Main Menu/playButton");
		Assert.Contains("REJECTING : NOT ENOUGH GAMES PLAYED", shown.Substring(0, third));
		Assert.Contains("BUNDLES SERVICE :: BUNDLE IS AVAILABLE", shown.Substring(third, again - third));
		Assert.Contains("endText: ", shown.Substring(third, again - third));
		Assert.Contains("REJECTING : ALREADY SHOWN IN THIS SESSION", shown.Substring(again));
		Assert.Contains("MAIN MENU :: NO BUNDLE TO SHOW", shown.Substring(again));

		var after = SavedGame();
		Assert.Equal(before.gold, after.gold);
		Assert.Equal(before.skins.Count, after.skins.Count);
	}
}
