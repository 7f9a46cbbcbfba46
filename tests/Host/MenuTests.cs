using System.Linq;
using System.Text.RegularExpressions;
using telvivik.fluffyfall.data;
using Xunit;

/// <summary>The main menu's jobs as a player plays them: the gallery and the daily spin.</summary>
public class MenuTests : HostTest
{
	/// <summary>A save past the FTUE on its first later launch, with this gold: the calendar's first day (20 G) is due.</summary>
	void LaterLaunchWith(int gold)
	{
		Launch("wait 8\n");
		SavedGlobal(global => global.FTUEStep = GlobalData.FTUEStep.GatchaDone);
		SavedGame(save => save.gold = gold);
	}

	[Fact]
	public void TheGalleryBrowsesByDragBuysWithGoldAndRefusesTooLittle()
	{
		LaterLaunchWith(200);

		// 220 G after the calendar: a drag from Blue to Red (150 G), bought; a drag on to Green (150 G), too dear;
		// then its purchase by IAP, unpaid.
		var shown = Launch(ToMenu + "press Main Menu/galleryButton\nwait 2\n" +
			"drag 900 1000 100 1000 0.5\nwait 2\ntexts\npress secondaryBuyButton/buyButton\nwait 3\npress Turnaround/quitButton\nwait 1\n" +
			"drag 900 1000 100 1000 0.5\nwait 2\nbuttons\npress Gallery/buyButton\nwait 2\nbuttons\npress popupTemplate(Clone)/dialogOk\nwait 1\npress Gallery/backButton\nwait 1\nstate\n");

		Assert.Contains("fluffyName: Red", shown);
		Assert.Contains("[secondaryBuyButton/buyButton] (off) 150 G", shown);
		Assert.Contains("[popupTemplate(Clone)/dialogOk] Your purchase was canceled.", shown);
		Assert.Contains("screens: MainMenuController", shown.Substring(shown.LastIndexOf("> state")));
		var save = SavedGame();
		Assert.Equal(70, save.gold);
		Assert.Contains(save.skins, s => s.skinId == "skin-red");
	}

	[Fact]
	public void TheMenuDailySpinWhenDueShowsTheGoldItCreditsThenIsOff()
	{
		LaterLaunchWith(0);
		// The spin is due ten minutes after the first launch: its date an hour back.
		SavedGame(save => save.rewards.ForEach(r => r.lastDateBinary = System.DateTime.UtcNow.AddHours(-1).ToBinary()));

		var shown = Launch(ToMenu + "press Daily Spin/spinButton\nwait 1\npress luckySpin/spinButton\nwait 8\nbuttons\npress winReward/okButton\nwait 2\ntexts\nstate\n");

		Assert.Contains("[Daily Spin/spinButton] (off)", shown);
		var save = SavedGame();
		Assert.Equal(1, save.rewards.Single(r => r.rewardId == "reward-daily").iteration);
		// After the calendar's 20 G, the wheel's random slot: the gold the reward screen shows is saved and the menu's
		// label shows it; the gatcha slot (one in eight) opens the free gatcha instead.
		var prize = Regex.Match(shown.Substring(shown.IndexOf("> press luckySpin")), @"Show reward screen (g(\d+)|SecondGatcha)");
		var after = shown.Substring(shown.LastIndexOf("> texts"));
		if (prize.Groups[2].Success)
		{
			Assert.Equal(20 + int.Parse(prize.Groups[2].Value), save.gold);
			Assert.Contains("Gold: " + save.gold + " G", after);
		}
		else
		{
			Assert.Equal(20, save.gold);
			Assert.Contains("state Gatcha", after);
		}
	}
}
