using System.Linq;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall.data;
using Xunit;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

/// <summary>The main menu's jobs as a player plays them: the gallery and the daily spin.</summary>
public class MenuTests : HostTest
{
	/// <summary>A save past the FTUE on its first later launch, with this gold: the calendar's first day (20 G) is due.</summary>
	void LaterLaunchWith(int gold)
	{
		Launch("wait 8\n");
		new BinaryFileSaver<GlobalData.Content>().Load(AgentManager.GetAgent(), "global_data", (ok, global) =>
		{
			global.FTUEStep = GlobalData.FTUEStep.GatchaDone;
			new BinaryFileSaver<GlobalData.Content>().Save(AgentManager.GetAgent(), "global_data", global, _ => { });
		});
		Edit(save => save.gold = gold);
	}

	Save.Content Edit(System.Action<Save.Content> change = null)
	{
		Save.Content content = null;
		var saver = new EncryptedJsonFileSaver<Save.Content>();
		saver.Load(AgentManager.GetAgent(), "save_data1_0_13", (ok, save) => content = save);
		if (change != null) { change(content); saver.Save(AgentManager.GetAgent(), "save_data1_0_13", content, _ => { }); }
		return content;
	}

	[Fact]
	public void TheGalleryBrowsesByDragBuysWithGoldAndRefusesTooLittle()
	{
		LaterLaunchWith(200);

		// 220 G after the calendar: a drag from Blue to Red (150 G), bought; a drag on to Green (150 G), too dear;
		// then its purchase by IAP, unpaid.
		var shown = Launch("wait 8\npress Calendar/Claim\nwait 1\npress winReward/okButton\nwait 1\npress Main Menu/galleryButton\nwait 2\n" +
			"drag 900 1000 100 1000 0.5\nwait 2\ntexts\npress secondaryBuyButton/buyButton\nwait 3\npress Turnaround/quitButton\nwait 1\n" +
			"drag 900 1000 100 1000 0.5\nwait 2\nbuttons\npress Gallery/buyButton\nwait 2\nbuttons\npress popupTemplate(Clone)/dialogOk\nwait 1\npress Gallery/backButton\nwait 1\nstate\n");

		Assert.Contains("fluffyName: Red", shown);
		Assert.Contains("[secondaryBuyButton/buyButton] (off) 150 G", shown);
		Assert.Contains("[popupTemplate(Clone)/dialogOk] Your purchase was canceled.", shown);
		Assert.Contains("screens: MainMenuController", shown.Substring(shown.LastIndexOf("> state")));
		var save = Edit();
		Assert.Equal(70, save.gold);
		Assert.Contains(save.skins, s => s.skinId == "skin-red");
	}

	[Fact]
	public void TheMenuDailySpinWhenDueSpinsAndSavesItsGoldThenIsOff()
	{
		LaterLaunchWith(0);
		// The spin is due ten minutes after the first launch: its date an hour back.
		Edit(save => save.rewards.ForEach(r => r.lastDateBinary = System.DateTime.UtcNow.AddHours(-1).ToBinary()));

		var shown = Launch("wait 8\npress Calendar/Claim\nwait 1\npress winReward/okButton\nwait 1\npress Daily Spin/spinButton\nwait 1\npress luckySpin/spinButton\nwait 8\nbuttons\n");

		Assert.Contains("[Daily Spin/spinButton] (off)", shown);
		var save = Edit();
		Assert.Equal(1, save.rewards.Single(r => r.rewardId == "reward-daily").iteration);
		// The calendar's 20 G and the wheel's slot: 20, 50 or 100 G (none on its second-gatcha slot, one in eight).
		Assert.Contains(save.gold, new[] { 40, 70, 120, 20 });
	}
}
