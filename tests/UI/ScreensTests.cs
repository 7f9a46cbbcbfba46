using System;
using System.Linq;
using System.Reflection;
using quarefen.core;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.effects;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.gallery;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.luckyspin;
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

		Assert.Equal("Win a new fluffy", Scenes.Get<Text>(button, "subText").text);
	}

	[Fact]
	public void GalleryThemesInitAgainKeepsOnlyTheNewPanels()
	{
		var themes = Object.FindObjectOfType<GalleryThemes>();

		themes.Init();
		Engine.Step();

		// The shipped themes: one, enabled.
		var panels = Scenes.Get<System.Collections.Generic.List<ThemePanel>>(themes, "themePanels");
		Assert.Single(panels);
		Assert.True(panels[0]);
	}

	[Fact]
	public void GalleryWorldTellsALaterListenerOfABorderHitAndLeavesAPreviewWithNoFluffyShown()
	{
		var world = Object.FindObjectOfType<GalleryWorldManager>();
		bool? rightBorder = null;
		world.OnHitBorder += right => rightBorder = right;
		ui.OpenGalleryFromMenu();
		Engine.RunFor(1f);

		// A swipe toward the one before the first fluffy, past the row's start.
		var touch = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(800, 0) };
		world.ControlPanel.OnPointerDown(touch);
		world.ControlPanel.OnBeginDrag(touch);
		world.ControlPanel.OnDrag(touch);
		Engine.Step();
		world.ControlPanel.OnEndDrag(touch);
		Engine.RunFor(2f);
		Assert.False(rightBorder);

		// The focused item hidden, as Hide leaves the selected one: its display holds no fluffy, and leaving the
		// preview does not throw.
		Scenes.Get<GalleryItems>(world, "items").FocusedItem.Hide();
		world.ExitPreview();
	}

	[Fact]
	public void TheGatchaTellsAWonSkinNewOnlyWhenItWasNotOwned()
	{
		SceneManager.LoadScene("Gatcha", LoadSceneMode.Additive);
		Engine.Step();
		var machine = Object.FindObjectOfType<telvivik.fluffyfall.gatcha.GatchaManager>();

		machine.GlassClicked(out var won, true, out var isNew, out _, null);
		Assert.True(isNew);

		// Every skin owned: the next one won is a duplicate.
		DataManager.Instance.Skins.skins.ForEach(s => Save.AddSkin(s, false));
		machine.GlassClicked(out won, true, out isNew, out _, won);
		Assert.False(isNew);
	}
}

/// <summary>The reward screen the spin, the mission and the bundle show.</summary>
public class WinRewardScreenTests : ComponentTest
{
	[Fact]
	public void EachScreenClosesByOKWithOnlyItsOwnCallersContinuation()
	{
		var root = Go("WinReward");
		var gold = Make<GoldEffect>(Go("Gold"), "goldText", Go("Text").AddComponent<Text>());
		var ok = Go("OK").AddComponent<Button>();
		var screen = Make<WinRewardScreenController>(root, "activationGO", Go("Activation"), "goldRewardGO", Go("GoldReward"),
			"fluffyRewardGO", Go("FluffyReward"), "goldRewardAnimator", Go("GoldAnim").AddComponent<Animator>(),
			"fluffyRewardAnimator", Go("FluffyAnim").AddComponent<Animator>(), "goldEffect", gold, "goldEffectDelay", 10f,
			"okButton", ok, "doubleButton", Go("Double").AddComponent<Button>(), "buttonPanel", Go("Buttons"));

		int spinClosed = 0;
		screen.Show(SpinReward.g50, false, _ => spinClosed++);
		Engine.Step();
		ok.onClick.Invoke();
		Engine.RunFor(1f);

		// The bundle's gold screen (BundlePopup) passes no callback.
		screen.Show(120);
		Engine.Step();
		ok.onClick.Invoke();
		Engine.RunFor(1f);

		Assert.Equal(1, spinClosed);

		// A calendar reward that is not gold shows no amount, yet offers OK.
		int calendarClosed = 0;
		screen.Show(telvivik.fluffyfall.calendar.RewardCalendarData.RewardValue.Fluffy, _ => calendarClosed++);
		Engine.RunFor(1f);
		Assert.True(ok.gameObject.activeSelf);
		ok.onClick.Invoke();
		Engine.RunFor(1f);

		Assert.Equal(1, calendarClosed);
		Assert.Empty(Engine.Exceptions);
	}
}
