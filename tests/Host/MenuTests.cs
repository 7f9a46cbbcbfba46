using System.Linq;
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
	public void TheMenuDailySpinWhenDueSpinsAndSavesItsGoldThenIsOff()
	{
		LaterLaunchWith(0);
		// The spin is due ten minutes after the first launch: its date an hour back.
		SavedGame(save => save.rewards.ForEach(r => r.lastDateBinary = System.DateTime.UtcNow.AddHours(-1).ToBinary()));

		var shown = Launch(ToMenu + "press Daily Spin/spinButton\nwait 1\npress luckySpin/spinButton\nwait 8\nbuttons\n");

		Assert.Contains("[Daily Spin/spinButton] (off)", shown);
		var save = SavedGame();
		Assert.Equal(1, save.rewards.Single(r => r.rewardId == "reward-daily").iteration);
		// The calendar's 20 G and the wheel's random slot: 20, 50 or 100 G (none on its second-gatcha slot).
		// That the wheel shows the slot it credits is PlayTests' FTUE spin, whose slot is fixed.
		Assert.Contains(save.gold, new[] { 40, 70, 120, 20 });
	}
}
