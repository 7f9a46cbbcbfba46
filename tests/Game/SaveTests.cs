using System;
using System.Collections.Generic;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall;
using telvivik.fluffyfall.achievements;
using telvivik.fluffyfall.missions;
using UnityEngine;
using Xunit;
using Legacy = telvivik.fluffyfall.data;

public class SaveTests : GameTest
{
	[Fact]
	public void SkinsAreOwnedShinyAndNewThroughTheSave()
	{
		var a = AddSkin("a");
		var b = AddSkin("b");

		Assert.True(Save.AddSkin(a, false));
		Assert.True(a.IsOwned && a.IsNew && !a.IsShiny);
		Assert.False(b.IsOwned || b.IsNew || b.IsShiny);

		Assert.True(Save.AddSkin(a, true));
		Assert.False(Save.AddSkin(a, true));
		Save.SetSkinOld(a);
		Assert.True(a.IsShiny && !a.IsNew);
	}

	[Fact]
	public void CurrentSkinFallsBackToTheFirstSkin()
	{
		var a = AddSkin("a");
		AddSkin("b");

		Save.SetCurrentSkin("gone");
		Assert.Same(a, Save.Skin);
	}

	[Fact]
	public void ALegacyBinarySaveIsMigratedIntoTheCurrentSave()
	{
		var a = AddSkin("a");
		var claimed = new DateTime(2019, 5, 1, 0, 0, 0, DateTimeKind.Utc);
		var legacy = new Legacy.Save.Content
		{
			gold = 250, bestScore = 40, currentSkinId = "a", lastClaimDate = claimed,
			skins = { new SkinSave { skinId = "a", isShiny = true } },
			achievementObjectivesSaves = new List<Legacy.AchievementObjectiveSave>(),
			globalAchievementsObjectivesSave = new Legacy.GlobalAchievementsObjectiveSave(),
			mission = new MissionSave(),
		};
		new BinaryFileSaver<Legacy.Save.Content>().Save(AgentManager.GetAgent(), "telvivik.fluffyfall.data.Save+Content", legacy, ok => { });

		bool loaded = false;
		saveService.LoadSave(ok => loaded = ok);

		Assert.True(loaded);
		Assert.Equal(250, Save.Gold);
		Assert.Equal(40, Save.BestScore);
		Assert.True(a.IsOwned && a.IsShiny);
		Assert.Equal(claimed, Save.LastClaimDate);
	}
}

public class SaveServiceTests : ComponentTest
{
	[Fact]
	public void SaveGameReportsAchievementsOnlyWhenAsked()
	{
		Data();
		var achievements = Resources.Load<Achievements>("Data/Achievements");
		Make<MissionsAndAchievementsManager>("achievements", achievements, "saveService", saveService);
		var objective = achievements.objectives[0];
		var save = saveService.Save.GetAchievementObjectiveSave(objective);
		save.progress = objective.steps[0].objective + 1;
		saveService.UnblockGameSaves();

		saveService.SaveGame(_ => { }, false);
		Engine.Step();
		Assert.False(save.steps[0].completed);

		saveService.SaveGame(_ => { });
		Engine.Step();
		Assert.True(save.steps[0].completed);
	}
}
