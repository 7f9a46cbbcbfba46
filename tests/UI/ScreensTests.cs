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
		Set(missions, "missions", Resources.Load<Missions>("Data/Missions"));
		Set(missions, "achievements", Resources.Load<telvivik.fluffyfall.achievements.Achievements>("Data/Achievements"));
		missions.Init();
		var rewards = new GameObject("Rewards");
		rewards.SetActive(false);
		Set(rewards.AddComponent<RewardsManager>(), "rewardsData", Resources.Load<Rewards>("Data/Rewards"));
		rewards.SetActive(true);
		new GameObject("IAP").AddComponent<IAPManager>();
		new GameObject("Ads").AddComponent<AdsManager>();

		Engine.SceneComponentBuilt = SceneData;
		Engine.RegisterScene("UI", () =>
		{
			var menu = new GameObject("Main Menu").AddComponent<MainMenuController>();
			var world = new GameObject("World").AddComponent<MainMenuWorld>();
			var fluffy = new GameObject("Fluffy").AddComponent<FluffyAppearanceController>();
			new GameObject("Body").AddComponent<SkinnedMeshRenderer>().transform.SetParent(fluffy.transform);
			Set(menu, "world", world);
			Set(world, "fluffyAppearance", fluffy);
			new GameObject("Gallery").AddComponent<GalleryScreenController>();
			new GameObject("Settings").AddComponent<SettingsScreenController>();
		});
		Engine.RegisterScene("Game", () =>
		{
			new GameObject("Game UI").AddComponent<GameMenuController>();
			var end = new GameObject("End Menu").AddComponent<EndMenuController>();
			Set(end, "gatchaButton", new BigButton.BigButtonData { mainText = "AVAILABLE SOON", subText = "OK" });
			Set(end, "gatchaRainbowButton", new BigButton.BigButtonData { mainText = "AVAILABLE SOON", subText = "OK" });
		});

		ui = new GameObject("UI Manager").AddComponent<UIManager>();
		SceneManager.LoadScene("UI", LoadSceneMode.Additive);
		SceneManager.LoadScene("Game", LoadSceneMode.Additive);
		Engine.Step();
		Engine.Step();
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

	/// <summary>
	/// What the saved scenes hold beside the references the engine fills: data assets, shadowed
	/// texts, the menu buttons' Button, art for each state of a state button.
	/// </summary>
	static void SceneData(Component c)
	{
		if ((c is Text || c is Image) && !c.GetComponent<Shadow>())
			c.gameObject.AddComponent<Shadow>();
		if ((c is GatchaButton || c is RewardCalendarButton) && !c.GetComponent<Button>())
			c.gameObject.AddComponent<Button>();
		if (c is GalleryThemes)
			Set(c, "themesAsset", Resources.Load<Themes>("Data/Themes"));
		for (var t = c.GetType(); t != null; t = t.BaseType)
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MultiStateButton<>))
			{
				int states = Enum.GetValues(t.GetGenericArguments()[0]).Length;
				Set(c, "images", Enumerable.Range(0, states).Select(i => new Sprite()).ToList());
				Set(c, "frontColors", Enumerable.Repeat(Color.white, states).ToList());
				Set(c, "backColors", Enumerable.Repeat(Color.white, states).ToList());
			}
	}

	static FieldInfo Field(Type type, string field)
	{
		for (var t = type; t != null; t = t.BaseType)
		{
			var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null) return f;
		}
		throw new MissingFieldException(type.Name, field);
	}

	static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }
	static T Get<T>(object target, string field) { return (T)Field(target.GetType(), field).GetValue(target); }

	bool[] Hidden() { return new HideableUI[] { menu, gallery, settings, end }.Select(s => s.Hidden).ToArray(); }

	static void Press(Component owner, string field)
	{
		var c = Get<Component>(owner, field);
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
		var button = Get<BigButton>(end, "mainBigButton");

		ui.ShowEndGameUI();
		ui.ShowGameUI();
		ui.ShowEndGameUI();

		Assert.Equal("AVAILABLE SOON", Get<BigButton.BigButtonData>(end, "gatchaButton").mainText);
		Assert.Equal("Available soon!", Get<Text>(button, "mainText").text);
	}
}
