/*
 * Tests the versioned save on top of GameTest's empty save and test catalogue: skin ownership,
 * shiny and new flags, resets, the current-skin fallback, and migration of legacy binary files.
 * The legacy files are written with BinaryFileSaver and then read back through the service's
 * LoadSave and LoadGlobal. The global data test builds its own SaveService, so the shared one is
 * not involved. SaveServiceTests checks separately that achievements are reported only when
 * SaveGame is asked to report.
 */
using System;
using System.Collections.Generic;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall;
using telvivik.fluffyfall.achievements;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.services.save;
using UnityEngine;
using Xunit;
using Legacy = telvivik.fluffyfall.data;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

public class SaveTests : GameTest
{
	[Fact]
	public void SkinsAreOwnedShinyAndNewThroughTheSave()
	{
		var a = AddSkin("a");
		var b = AddSkin("b");

		// Adding a new plain skin returns true and marks it owned and new, not shiny; skin b,
		// which was never added, has none of the three flags.
		Assert.True(Save.AddSkin(a, false));
		Assert.True(a.IsOwned && a.IsNew && !a.IsShiny);
		Assert.False(b.IsOwned || b.IsNew || b.IsShiny);

		// Adding the owned skin as shiny returns true as an upgrade; a second shiny add returns
		// false.
		Assert.True(Save.AddSkin(a, true));
		Assert.False(Save.AddSkin(a, true));
		// Marking the skin old clears IsNew and keeps shiny.
		Save.SetSkinOld(a);
		Assert.True(a.IsShiny && !a.IsNew);
	}

	[Fact]
	public void AShinySkinAddedAgainIsNoUpgradeOnASaveOtherThanTheCurrentOne()
	{
		var a = AddSkin("a");
		// The other save already holds a as shiny, so the add must return false and the shiny
		// count stay at 1.
		var other = Asset<Save>("{\"content\":{\"skins\":[{\"skinId\":\"a\",\"isShiny\":true}]}}");

		Assert.False(other.AddSkin(a, true));
		Assert.Equal(1, other.GetShinyCount());
	}

	[Fact]
	public void AchievementAndMissionProgressDoNotSurviveAReset()
	{
		var objective = Resources.Load<Achievements>("Data/Achievements").objectives[0];
		// Reset first, so the progress written next belongs to a fresh save.
		saveService.ResetSave();
		Save.GetAchievementObjectiveSave(objective).progress = 5;
		Save.Mission.progress = 3;

		// A second reset must bring the achievement progress of 5 and the mission progress of 3
		// back to 0.
		saveService.ResetSave();

		Assert.Equal(0, Save.GetAchievementObjectiveSave(objective).progress);
		Assert.Equal(0, Save.Mission.progress);
	}

	[Fact]
	public void CurrentSkinFallsBackToTheFirstSkin()
	{
		var a = AddSkin("a");
		AddSkin("b");

		// "gone" is in no catalogue, so the current skin must be the first one added, a.
		Save.SetCurrentSkin("gone");
		Assert.Same(a, Save.Skin);
	}

	[Fact]
	public void ALegacyBinarySaveIsMigratedIntoTheCurrentSave()
	{
		var a = AddSkin("a");
		// A UTC date, so the migrated LastClaimDate compares equal with no time-zone shift.
		var claimed = new DateTime(2019, 5, 1, 0, 0, 0, DateTimeKind.Utc);
		var legacy = new Legacy.Save.Content
		{
			gold = 250, bestScore = 40, currentSkinId = "a", lastClaimDate = claimed,
			skins = { new SkinSave { skinId = "a", isShiny = true } },
			achievementObjectivesSaves = new List<Legacy.AchievementObjectiveSave>(),
			globalAchievementsObjectivesSave = new Legacy.GlobalAchievementsObjectiveSave(),
			mission = new MissionSave(),
		};
		// The legacy content is written under the legacy type's full name, where LoadSave must
		// find it.
		new BinaryFileSaver<Legacy.Save.Content>().Save(AgentManager.GetAgent(), "telvivik.fluffyfall.data.Save+Content", legacy, ok => { });

		bool loaded = false;
		// A successful load answers true and must bring over the gold, best score, the shiny
		// ownership of a, and the claim date.
		saveService.LoadSave(ok => loaded = ok);

		Assert.True(loaded);
		Assert.Equal(250, Save.Gold);
		Assert.Equal(40, Save.BestScore);
		Assert.True(a.IsOwned && a.IsShiny);
		Assert.Equal(claimed, Save.LastClaimDate);
	}

	[Fact]
	public void AnOldGlobalSaveIsLoadedOnceAndKeptUnderTheNewName()
	{
		// The shared global content is kept here and put back in finally, because the load
		// replaces it.
		var kept = saveService.Global.content;
		try
		{
			// Written without a name, as an old global save.
			new BinaryFileSaver<Legacy.GlobalData.Content>().Save(AgentManager.GetAgent(), new Legacy.GlobalData.Content { FTUEStep = Legacy.GlobalData.FTUEStep.GatchaDone }, ok => { });

			int answers = 0;
			saveService.LoadGlobal(() => answers++);

			// The callback must run exactly once.
			Assert.Equal(1, answers);
			Legacy.GlobalData.Content saved = null;
			// The data must then be readable under "global_data".
			new BinaryFileSaver<Legacy.GlobalData.Content>().Load(AgentManager.GetAgent(), "global_data", (ok, data) => saved = data);
			Assert.Equal(Legacy.GlobalData.FTUEStep.GatchaDone, saved.FTUEStep);
		}
		finally
		{
			saveService.Global.content = kept;
		}
	}

	[Fact]
	public void TheGlobalDataIsCopiedWithItsConsentsFirstMissionAndNotificationChoice()
	{
		var settings = ScriptableObject.CreateInstance<SaveServiceData>();
		// The JSON sets notificationActivated to 1, which must read as Notifications.Off, along
		// with the first-mission and consent flags.
		settings.defaultGlobalData = Asset<Legacy.GlobalData>("{\"content\":{\"firstMissionCollected\":true,\"isEULAAccepted\":false,\"isGDPRAccepted\":false,\"settings\":{\"notificationActivated\":1}}}");
		settings.defaultSave = Asset<Save>("{\"content\":{}}");
		// A fresh SaveService, so the shared one from GameTest is not changed.
		var service = new SaveService();
		service.Init(settings);

		Assert.True(service.Global.content.firstMissionCollected);
		Assert.False(service.Global.content.isEULAAccepted || service.Global.content.isGDPRAccepted);
		Assert.Equal(Legacy.Settings.Notifications.Off, service.Global.content.settings.NotificationActivated);

		// Resetting the global save must keep the notification choice Off.
		service.ResetGlobalSave();
		Assert.Equal(Legacy.Settings.Notifications.Off, service.Global.content.settings.NotificationActivated);
	}
}

public class SaveServiceTests : ComponentTest
{
	[Fact]
	public void SaveGameReportsAchievementsOnlyWhenAsked()
	{
		Data();
		var achievements = Resources.Load<Achievements>("Data/Achievements");
		// The missions manager is given the achievements and the shared save service.
		Make<MissionsAndAchievementsManager>("achievements", achievements, "saveService", saveService);
		var objective = achievements.objectives[0];
		var save = saveService.Save.GetAchievementObjectiveSave(objective);
		// The progress is one more than the first step's objective, so that step is due to
		// complete.
		save.progress = objective.steps[0].objective + 1;
		saveService.UnblockGameSaves();

		// With false as the second argument, the save must not complete the step, even after a
		// step.
		saveService.SaveGame(_ => { }, false);
		Engine.Step();
		Assert.False(save.steps[0].completed);

		// Called without the flag, the save reports the achievements, and the step is completed
		// after one engine step.
		saveService.SaveGame(_ => { });
		Engine.Step();
		Assert.True(save.steps[0].completed);
	}
}
