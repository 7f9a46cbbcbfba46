/*
 * Builds the game's managers (data, missions and achievements, rewards, IAP, ads), loads the
 * Utils, UI and Game UI scenes additively, steps the engine so their objects exist, then
 * initialises UIManager's menu and game UI; each test then drives one screen through UIManager or
 * the components it finds. The global data on the process-wide save service is reset before and
 * after each test, so one test's settings or FTUE step never reach the next. WinRewardScreenTests
 * instead builds a reward screen from bare components with Make and checks which continuation each
 * OK runs.
 */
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
using telvivik.fluffyfall.challenges.ui;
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
	/// <summary>
	/// Looked up once the game UI is initialised and stepped, so that its serialized buttons can be
	/// read by the tests.
	/// </summary>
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
		// The object stays inactive while rewardsData is set, so the manager's Awake runs with its
		// data in place, as Make does for other components.
		var rewards = new GameObject("Rewards");
		rewards.SetActive(false);
		Scenes.Set(rewards.AddComponent<RewardsManager>(), "rewardsData", Resources.Load<Rewards>("Data/Rewards"));
		rewards.SetActive(true);
		new GameObject("IAP").AddComponent<IAPManager>();
		new GameObject("Ads").AddComponent<AdsManager>();

		// Registered after the managers exist and before any scene loads, so the scenes'
		// components are built among them.
		Scenes.Register();

		SceneManager.LoadScene("Utils", LoadSceneMode.Additive);
		SceneManager.LoadScene("UI", LoadSceneMode.Additive);
		SceneManager.LoadScene("Game UI", LoadSceneMode.Additive);
		// The additive loads take effect only as the engine steps, so UIManager is searched for
		// after the steps and not right after LoadScene.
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
		// The engine's scene hook and the global are cleared before the base tears down, so
		// neither reaches the next test.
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
		// With 100 G the end screen's gatcha offer can be afforded, so the main big button shows
		// it.
		Save.AddGold(100);
		var button = Scenes.Get<BigButton>(end, "mainBigButton");

		// Shown, hidden by the game screen, then shown again: the label checked is the one the
		// second show sets, not the first.
		ui.ShowEndGameUI();
		ui.ShowGameUI();
		ui.ShowEndGameUI();

		Assert.Equal("Win a new fluffy", Scenes.Get<Text>(button, "subText").text);
	}

	[Fact]
	public void GalleryThemesInitAgainKeepsOnlyTheNewPanels()
	{
		var themes = Object.FindObjectOfType<GalleryThemes>();

		// Init runs again on themes the scene already set up; the step lets any panel from the
		// first Init be destroyed.
		themes.Init();
		Engine.Step();

		// The shipped themes: one, enabled.
		var panels = Scenes.Get<System.Collections.Generic.List<ThemePanel>>(themes, "themePanels");
		Assert.Single(panels);
		// Unity's bool conversion of an object is false once it is destroyed, so this checks that
		// the one panel left is live.
		Assert.True(panels[0]);
	}

	[Fact]
	public void GalleryWorldTellsALaterListenerOfABorderHitAndLeavesAPreviewWithNoFluffyShown()
	{
		var world = Object.FindObjectOfType<GalleryWorldManager>();
		bool? rightBorder = null;
		// Subscribed after the world exists and before the gallery opens; the nullable stays null
		// unless the event fires.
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

		// The first draw passes no previous skin; the second passes the one just won.
		machine.GlassClicked(out var won, true, out var isNew, out _, null);
		Assert.True(isNew);

		// Every skin owned: the next one won is a duplicate.
		DataManager.Instance.Skins.skins.ForEach(s => Save.AddSkin(s, false));
		machine.GlassClicked(out won, true, out isNew, out _, won);
		Assert.False(isNew);
	}

	[Fact]
	public void EndScreenOffersTheLeaderboardOnEveryShow()
	{
		var leaderboard = Scenes.Get<Button>(end, "LeaderboardButton");

		ui.ShowEndGameUI();
		bool first = leaderboard.gameObject.activeSelf;
		ui.ShowGameUI();
		ui.ShowEndGameUI();

		Assert.True(first);
		Assert.True(leaderboard.gameObject.activeSelf);
	}

	[Fact]
	public void MenuGatchaButtonComesBackWithGoldAndStopsShakingOnARainbowDay()
	{
		var button = Scenes.Get<GatchaButton>(Object.FindObjectOfType<MainMenuController>(), "gatchaButton");
		var shaken = Scenes.Get<Image>(button, "gatchaButtonImageSecondary").transform;
		// hideWhenCantAfford makes the button hide while the save has too little gold; the first
		// Show runs at zero gold.
		Scenes.Set(button, "hideWhenCantAfford", true);
		// A button without a countdown text.
		Scenes.Set(button, "timeText", null);

		// Baseline count, so that only exceptions raised by these Show calls, such as from the
		// null timeText, fail the test.
		int errors = Engine.Exceptions.Count;
		button.Show();
		bool hiddenWithoutGold = !button.gameObject.activeSelf;
		Save.AddGold(100);
		button.Show();
		Engine.RunFor(1.2f);

		var rainbow = quarefen.core.remote.RemoteModels.GetRemoteModel<telvivik.fluffyfall.rainbowday.RainbowDaysRemoteData>();
		// A crontab firing at midnight every day makes today a rainbow day, so the shaking image
		// must stay where it is over 3 s.
		rainbow.RainbowCrontab = "0 0 * * *";
		try
		{
			button.Show();
			var at = shaken.position;
			Engine.RunFor(3f);

			Assert.True(hiddenWithoutGold);
			Assert.True(button.gameObject.activeSelf);
			Assert.Equal(at, shaken.position);
			Assert.Equal(errors, Engine.Exceptions.Count);
		}
		finally
		{
			// The remote model outlives the test: its crontab is put back even when an assertion
			// throws.
			rainbow.RainbowCrontab = string.Empty;
		}
	}

	[Fact]
	public void ARevivedOffersTimerDoesNotCloseTheNextOffer()
	{
		var revive = Object.FindObjectOfType<ReviveScreenController>();
		var first = new System.Collections.Generic.List<bool>();
		var second = new System.Collections.Generic.List<bool>();

		// The first offer's timer runs from 0.5 s for 3 s; the player revives at 2 s and the next offer opens.
		revive.Model = new ReviveScreenVM { callback = first.Add, score = 12, bestScore = 20 };
		Engine.RunFor(2f);
		Scenes.Get<Button>(revive, "reviveButton").onClick.Invoke();
		revive.Model = new ReviveScreenVM { callback = second.Add, score = 30, bestScore = 20 };
		// The second offer opens at 2 s and its timer runs from 2.5 s to 5.5 s; at 4 s the first
		// offer's end at 3.5 s has passed, so the screen must still be open with no answer.
		Engine.RunFor(2f);
		bool open = Scenes.Get<GameObject>(revive, "activation").activeSelf;
		var beforeItsTimeout = second.ToArray();
		// At 6 s the second offer has timed out, which answers false once.
		Engine.RunFor(2f);

		Assert.Equal(new[] { true }, first);
		Assert.True(open);
		Assert.Empty(beforeItsTimeout);
		Assert.Equal(new[] { false }, second);
	}

	[Fact]
	public void AChallengeAdNotWatchedDeclinesTheOfferOnce()
	{
		// A challenge offered with no life left: its button is the ad's.
		SceneManager.LoadScene("Game", LoadSceneMode.Additive);
		Engine.Step();
		GameManager.Instance.Init();
		var hud = ui.GameUI.ChallengeHUD;
		// With no life left, the HUD shows its ads button rather than the free one.
		Save.ChallengeRemainingLifes = 0;
		var challenge = new telvivik.fluffyfall.services.Challenge(new telvivik.fluffyfall.services.ChallengeConfig { name = "First", id = "challenge-first", descritpionKey = "OK", objectives = new[] { 100 } }, new telvivik.fluffyfall.services.ChallengeSave { id = "challenge-first" });
		var answers = new System.Collections.Generic.List<bool>();
		int errors = Engine.Exceptions.Count;

		hud.Prepare(challenge);
		hud.Show();
		hud.ShowChallengeButton(answers.Add);
		Engine.RunFor(1f);
		Scenes.Get<ChallengeGameplayHUD.ChallengeButton>(hud, "challengeButtonAds").button.onClick.Invoke();
		// The ad network answers that the ad was not watched, in place of the stand-in's answer.
		Object.FindObjectsOfType<MonoBehaviour>().Single(m => m.GetType().Name == "UnitySendMessage").StopAllCoroutines();
		// The string "false" is the ad network's answer that the reward was not earned.
		AdsManager.Instance.RewardedAdDone("false");
		// Eight seconds let any later answer arrive; the list must still hold a single false.
		Engine.RunFor(8f);

		Assert.Equal(new[] { false }, answers);
		Assert.Equal(errors, Engine.Exceptions.Count);
	}

	[Fact]
	public void AGalleryPressHeldLongIsNoTapAfterTheGameWasPaused()
	{
		// The gallery's touch panel, on screen.
		var panel = new GameObject("Touch Panel").AddComponent<GalleryControlPanel>();
		panel.gameObject.AddComponent<Touches>();
		int taps = 0;
		panel.OnTap += () => taps++;
		var at = new Vector3(540, 1000, 0);

		// A game paused for 3 seconds.
		Time.timeScale = 0;
		Engine.RunFor(3f);
		Time.timeScale = 1;
		// A press held for 2 seconds, then a tap.
		Input.SetMouse(at, true);
		Engine.RunFor(2f);
		Input.SetMouse(at, false);
		Engine.Step();
		Input.SetMouse(at, true);
		Engine.Step();
		Input.SetMouse(at, false);
		Engine.Step();

		Assert.Equal(1, taps);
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
		// The gold effect's delay of 10 s keeps it from running within the one-second waits below.
		var screen = Make<WinRewardScreenController>(root, "activationGO", Go("Activation"), "goldRewardGO", Go("GoldReward"),
			"fluffyRewardGO", Go("FluffyReward"), "goldRewardAnimator", Go("GoldAnim").AddComponent<Animator>(),
			"fluffyRewardAnimator", Go("FluffyAnim").AddComponent<Animator>(), "goldEffect", gold, "goldEffectDelay", 10f,
			"okButton", ok, "doubleButton", Go("Double").AddComponent<Button>(), "buttonPanel", Go("Buttons"));

		int spinClosed = 0;
		// The spin's screen carries a continuation; OK must call it exactly once.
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
		// A non-gold calendar reward still shows OK, and its own continuation runs once.
		screen.Show(telvivik.fluffyfall.calendar.RewardCalendarData.RewardValue.Fluffy, _ => calendarClosed++);
		Engine.RunFor(1f);
		Assert.True(ok.gameObject.activeSelf);
		ok.onClick.Invoke();
		Engine.RunFor(1f);

		Assert.Equal(1, calendarClosed);
		Assert.Empty(Engine.Exceptions);
	}
}
