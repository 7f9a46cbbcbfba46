using System;
using System.IO;
using System.Linq;
using System.Reflection;
using quarefen.core;
using quarefen.saver;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.gallery;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.themes;
using telvivik.fluffyfall.ui;
using telvivik.fluffyfall.world;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The menu and game screens, loaded in their scenes and driven through UIManager.</summary>
public class ScreensTests : GameTest
{
	readonly UIManager ui;
	readonly MainMenuController menu;
	readonly GalleryScreenController gallery;
	readonly SettingsScreenController settings;
	readonly EndMenuController end;

	public ScreensTests()
	{
		ResetGlobal();
		DataManager.Instance.skins = Resources.Load<FluffiesSkins>("Data/Skins");
		DataManager.Instance.translation = Resources.Load<I18nTranslation>("Data/Translation");
		DataManager.Instance.Init();
		var missions = MissionsAndAchievementsManager.Instance;
		Scenes.Set(missions, "missions", Resources.Load<Missions>("Data/Missions"));
		Scenes.Set(missions, "achievements", Resources.Load<telvivik.fluffyfall.achievements.Achievements>("Data/Achievements"));
		missions.Init();
		var rewards = new GameObject("Rewards");
		rewards.SetActive(false);
		Scenes.Set(rewards.AddComponent<RewardsManager>(), "rewardsData", Resources.Load<Rewards>("Data/Rewards"));
		rewards.SetActive(true);
		new GameObject("IAP").AddComponent<IAPManager>();
		new GameObject("Ads").AddComponent<AdsManager>();

		Scenes.Register();

		SceneManager.LoadScene("Utils", LoadSceneMode.Additive);
		SceneManager.LoadScene("UI", LoadSceneMode.Additive);
		SceneManager.LoadScene("Game UI", LoadSceneMode.Additive);
		Engine.Step();
		Engine.Step();
		Engine.Step();
		ui = Object.FindObjectOfType<UIManager>();
		ui.InitializeMenuUI();
		ui.InitializeGameUI();
		Engine.Step();
		menu = Object.FindObjectOfType<MainMenuController>();
		gallery = Object.FindObjectOfType<GalleryScreenController>();
		settings = Object.FindObjectOfType<SettingsScreenController>();
		end = Object.FindObjectOfType<EndMenuController>();
	}

	public override void Dispose()
	{
		Engine.SceneComponentBuilt = null;
		ResetGlobal();
		base.Dispose();
	}

	/// <summary>The global data is the process-wide save service's: each test starts from the defaults.</summary>
	void ResetGlobal() { saveService.Global.content = Asset<GlobalData>("{\"content\":{\"settings\":{}}}").content; }

	bool[] Hidden() { return new HideableUI[] { menu, gallery, settings, end }.Select(s => s.Hidden).ToArray(); }

	static void Press(Component owner, string field)
	{
		var c = Scenes.Get<Component>(owner, field);
		(c as Button ?? c.GetComponentInChildren<Button>()).onClick.Invoke();
	}

	[Fact]
	public void ShowsEachScreenInTurnWithTheOthersHidden()
	{
		ui.ShowMainMenu();
		Assert.Equal(new[] { false, true, true, true }, Hidden());
		ui.OpenGalleryFromMenu();
		Assert.Equal(new[] { true, false, true, true }, Hidden());
		ui.ShowSettingsUI();
		Assert.Equal(new[] { true, true, false, true }, Hidden());
		ui.ShowEndGameUI();
		Assert.Equal(new[] { true, true, true, false }, Hidden());
	}

	[Fact]
	public void SettingsChangeLanguageAndSoundAndAreSavedOnlyWhenChanged()
	{
		string file = Path.Combine(dataPath, "global_data.ff");
		ui.ShowSettingsUI();
		Press(settings, "backButton");
		Assert.False(File.Exists(file));

		ui.ShowSettingsUI();
		Press(settings, "languageButton");
		Press(settings, "musicButton");
		Press(settings, "backButton");

		Assert.False(menu.Hidden);
		GlobalData.Content saved = null;
		new BinaryFileSaver<GlobalData.Content>().Load(AgentManager.GetAgent(), "global_data", (ok, data) => saved = data);
		Assert.Equal(Settings.Language.ger, saved.settings.language);
		Assert.Equal(Settings.SoundLevel.high, saved.settings.MusicLevel);
	}

	[Fact]
	public void EndScreenButtonsShowTranslationsAndKeepTheirKeys()
	{
		// The first games' gatcha offer.
		saveService.Global.content.FTUEStep = GlobalData.FTUEStep.DailyRewardCollected;
		Save.AddGold(100);
		var button = Scenes.Get<BigButton>(end, "mainBigButton");

		ui.ShowEndGameUI();
		ui.ShowGameUI();
		ui.ShowEndGameUI();

		Assert.Equal("WIN A FLUFFY", Scenes.Get<BigButton.BigButtonData>(end, "gatchaButton").subText);
		Assert.Equal("Win a new fluffy", Scenes.Get<Text>(button, "subText").text);
	}
}
