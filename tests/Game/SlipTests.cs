using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using quarefen.core;
using telvivik.fluffyfall.achievements;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.effects;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.notifications;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>The rules mended in issue 8, each through the game's own classes.</summary>
public class SlipTests : EngineTest
{
	readonly SaveService saveService;

	public SlipTests()
	{
		// The save's settings push the sound levels to the AudioManager as the save service starts.
		Make<AudioManager>();
		saveService = Services.GetService<SaveService>();
		global = JsonUtility.ToJson(saveService.Global.content);
	}

	// The save service outlives the test: what the tests change in it is put back.
	readonly string global;

	public override void Dispose()
	{
		JsonUtility.FromJsonOverwrite(global, saveService.Global.content);
		saveService.ResetSave();
		base.Dispose();
	}

	/// <summary>Adds a component with its serialized fields set (name, value pairs) before Awake, as a scene does.</summary>
	static T Make<T>(GameObject go, params object[] fields) where T : Component
	{
		bool active = go.activeSelf;
		go.SetActive(false);
		var c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
			Scenes.Set(c, (string)fields[i], fields[i + 1]);
		go.SetActive(active);
		return c;
	}

	static T Make<T>(params object[] fields) where T : Component { return Make<T>(new GameObject(typeof(T).Name), fields); }

	static GameObject Go(string name) { return new GameObject(name); }

	static DataManager Data()
	{
		var data = Make<DataManager>("translation", Resources.Load<I18nTranslation>("Data/Translation"), "skins", Resources.Load<FluffiesSkins>("Data/Skins"));
		data.Init();
		return data;
	}

	[Fact]
	public void RemoveAdsPopupIsOfferedAfterTheFirstInterstitialOnly()
	{
		saveService.Global.content.FTUEStep = GlobalData.FTUEStep.GatchaDone;
		Data();
		Make<ApplicationCloseHandler>();
		var backdrop = Go("Popup").AddComponent<Image>().gameObject;
		var popup = Make<PopupController>(backdrop, "loadingScreen", Go("Loading"), "loadingMessage", Go("Message").AddComponent<Text>(), "cancelLoading", Go("Cancel").AddComponent<Button>());
		Make<UIManager>("popup", popup);
		var ads = Make<AdsManager>();
		Engine.Step();

		// The shipped config shows an interstitial every tenth game.
		var offered = new List<bool>();
		for (int game = 0; game < 20; game++)
		{
			ads.DisplayEndGameInterstital(offered.Add);
			Engine.RunFor(0.1f);
		}

		Assert.Equal(new[] { 9 }, Enumerable.Range(0, offered.Count).Where(i => offered[i]));
		Assert.Equal(20, offered.Count);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GoldScreenClosesWithoutAnEarlierCallersContinuation()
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
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void NextTryCountsTheMinutesLeftOfANinetyMinuteDelay()
	{
		saveService.Save.LastChallengeDatetime = DateTime.Now.AddMinutes(-10);
		var challenge = new Challenge { TimeToRestoreLifes = TimeSpan.FromMinutes(90) };

		Assert.Equal(79, challenge.TimeToNextTry);
	}

	[Fact]
	public void IceBarDrainsAgainAfterASecondFill()
	{
		var vignetting = Go("Vignetting").AddComponent<RawImage>();
		vignetting.material = new Material();
		var screen = Make<IceEffectManager>("vignetting", vignetting);
		var fluffy = Go("Fluffy");
		fluffy.SetActive(false);
		var look = Make<FluffyAppearanceController>(fluffy, "gameMaterial", new Material());
		var ice = Make<IceManager>("IceFadeOutTime", 1f, "IceLoopAudio", Go("Loop").AddComponent<AudioSource>());
		ice.Init(screen, look);

		ice.AddIce(0.5f);
		Engine.RunFor(1f);
		Assert.Equal(0f, ice.IceLevel);

		ice.AddIce(0.5f);
		Engine.RunFor(1f);
		Assert.Equal(0f, ice.IceLevel);
	}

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

	[Fact]
	public void ReminderIsScheduledOnSuspendAtTheRewardsTimeAndRemovedOnResume()
	{
		Data();
		var rewards = Make<RewardsManager>("rewardsData", Resources.Load<Rewards>("Data/Rewards"));
		Make<NotificationsManager>();
		Make<ApplicationCloseHandler>();
		Engine.Step();

		Engine.SendApplicationPause(true);
		var daily = rewards.GetReward(NotificationsManager.DAILY_REWARD);
		var reminder = NPBinding.NotificationService.Scheduled.First();
		Assert.Equal("DailyReward", reminder.UserInfo["target"]);
		Assert.InRange((reminder.FireDate - daily.AvailabilityTime.ToLocalTime()).TotalSeconds, -1, 1);

		Engine.SendApplicationPause(false);
		Assert.Empty(NPBinding.NotificationService.Scheduled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GyroTiltMovesTheFluffyWhenTheSettingSaysGyroscope()
	{
		saveService.Global.content.settings.ControlType = Settings.Control.gyroscope;
		Make<MissionsAndAchievementsManager>();
		Input.gyro.SetAttitude(Quaternion.identity);
		var go = Go("Fluffy");
		go.AddComponent<Rigidbody>();
		go.AddComponent<AudioSource>();
		Make<FluffyGameController>(go, "bones", new List<Rigidbody>(), "bonesInitialRotation", new List<Vector3>(),
			"accelerometerSensitivity", new AnimationCurve(new Keyframe(-1, 10), new Keyframe(1, 10)),
			"PhoneOrientationHandler", Go("Phone").transform, "PhoneOrientationFilterHandler", Go("Filter").transform);

		Input.gyro.SetAttitude(Quaternion.Euler(20, 0, 0));
		Engine.RunFor(1f);

		Assert.True(new Vector2(go.transform.position.x, go.transform.position.z).magnitude > 1f);
		Assert.Empty(Engine.Exceptions);
	}
}
