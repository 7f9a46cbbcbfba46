/*
 * Tests of the challenge service and of the missions and achievements manager on the saved game.
 * The challenge served depends on three things: games played, whether the first challenge is
 * completed, and the remote start date with the save's lives and last challenge time. Tests that
 * change the remote data or the first challenge's save put them back in finally. MissionsTests
 * gives the manager its Missions and Achievements assets through Scenes.Set, then calls Init and
 * drives it with game events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using quarefen.core;
using quarefen.core.remote;
using quarefen.services.analytics;
using telvivik.fluffyfall;
using telvivik.fluffyfall.achievements;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.challenges;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using UnityEngine;
using Xunit;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

public class ChallengeServiceTests : SavedGameTest
{
	readonly ChallengeService service;

	public ChallengeServiceTests() { service = Services.GetService<ChallengeService>(); }

	[Fact]
	public void ChallengesWaitForTheFirstGamesThenServeTheFirstOneThenOneADay()
	{
		var remote = RemoteModels.GetRemoteModel<ChallengesRemoteData>();
		var first = service.challenges.firstChallenge;
		first.Save.completed = false;
		save.AddGamePlayed();
		save.AddGamePlayed();
		// With two games played there is no challenge; the third game unlocks the first challenge.
		Assert.Null(service.GetChallenge());

		save.AddGamePlayed();
		Assert.Same(first, service.GetChallenge());

		first.Save.completed = true;
		try
		{
			// Dates use dd/MM/yyyy in the invariant culture. Once the first challenge is done, a
			// start date of yesterday serves "challenge-big" and today serves "challenge-ice", so
			// the daily challenge changes with the day.
			remote.ChallengeStartDate = DateTime.Now.AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
			Assert.Equal("challenge-big", service.GetChallenge().Id);
			remote.ChallengeStartDate = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
			Assert.Equal("challenge-ice", service.GetChallenge().Id);
		}
		finally
		{
			remote.ChallengeStartDate = "09/03/2018";
			first.Save.completed = false;
		}
	}

	[Fact]
	public void AStartDateInTheFutureStillServesAChallengeADay()
	{
		var remote = RemoteModels.GetRemoteModel<ChallengesRemoteData>();
		for (int i = 0; i < 3; i++) save.AddGamePlayed();
		service.challenges.firstChallenge.Save.completed = true;
		try
		{
			remote.ChallengeStartDate = DateTime.Now.AddDays(1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
			// A start date of tomorrow still serves a challenge: "challenge-big", the same one as
			// a start date of yesterday.
			Assert.Equal("challenge-big", service.GetChallenge().Id);
		}
		finally
		{
			remote.ChallengeStartDate = "09/03/2018";
			service.challenges.firstChallenge.Save.completed = false;
		}
	}

	[Fact]
	public void LivesRefillEachDayAndOnceTheDelayHasPassedAndEachStartUsesOne()
	{
		for (int i = 0; i < 3; i++) save.AddGamePlayed();
		service.challenges.firstChallenge.Save.currentStep = 2;

		var challenge = service.GetChallenge();
		Assert.Equal(1, save.ChallengeRemainingLifes);
		// Serving the challenge resets its step from 2 to 0 and gives one life.
		Assert.Equal(0, challenge.Save.currentStep);

		challenge.SetChallengeStarted();
		service.GetChallenge();
		// Starting spends the life, and a second GetChallenge the same day does not refill it.
		Assert.Equal(0, save.ChallengeRemainingLifes);

		// Moving the last challenge time 31 minutes back passes the refill delay, so the next
		// GetChallenge restores the life.
		save.LastChallengeDatetime = DateTime.Now.AddMinutes(-31);
		service.GetChallenge();
		Assert.Equal(1, save.ChallengeRemainingLifes);
	}

	[Fact]
	public void NextTryCountsTheMinutesLeftOfANinetyMinuteDelay()
	{
		save.LastChallengeDatetime = DateTime.Now.AddMinutes(-10);
		var challenge = new Challenge { TimeToRestoreLifes = TimeSpan.FromMinutes(90) };

		// 90 minutes minus a little over 10 elapsed leaves just under 80 minutes. The whole
		// minutes give 79.
		Assert.Equal(79, challenge.TimeToNextTry);
	}
}

public class MissionsTests : SavedGameTest
{
	readonly MissionsAndAchievementsManager manager;

	public MissionsTests()
	{
		manager = new GameObject("Missions").AddComponent<MissionsAndAchievementsManager>();
		Set("missions", Resources.Load<Missions>("Data/Missions"));
		Set("achievements", Resources.Load<Achievements>("Data/Achievements"));
	}

	void Set(string field, object value)
	{
		Scenes.Set(manager, field, value);
	}

	[Fact]
	public void ANewMissionIsUnlockedByTheBestScoreAndOfAnotherTypeThanTheLastOne()
	{
		manager.Init();
		var drawn = new List<Missions.Mission>();
		for (int i = 0; i < 30; i++)
		{
			manager.NewMission();
			drawn.Add(manager.CurrentMission);
		}

		for (int i = 1; i < drawn.Count; i++)
		{
			Assert.NotEqual(drawn[i - 1].type, drawn[i].type);
			// With the saved game's best score, every mission drawn after the first has unlock
			// score 0, and no two in a row share a type.
			Assert.Equal(0, drawn[i].unlockScore);
		}
		Assert.True(manager.IsMissionActive);
	}

	[Fact]
	public void PointsCompleteAOneGameMissionAtItsTargetAndTheRewardRaisesTheNextTarget()
	{
		save.Mission = new MissionSave { id = "mission-points", active = true };
		manager.Init();
		int completions = 0;
		manager.OnMissionComplete += () => completions++;
		manager.SetupMission();
		// Trace: 15 points end with the first game and do not carry over. 15 more in the next game
		// do not complete, and +5 (20 in one game) does, so the target lies above 15 and at most
		// 20. After the reward is applied, the objective is 40.
		manager.StartAcknowlegdeProgression();

		manager.OnGameStart();
		manager.OnPointScored(15);
		manager.OnGameEnd();
		manager.OnGameStart();
		manager.OnPointScored(15);
		Assert.Equal(0, completions);

		manager.OnPointScored(5);
		Assert.Equal(1, completions);
		Assert.True(manager.IsComplete);

		manager.SetMissionRewarded();
		manager.ApplyChanges();
		Assert.Equal(40f, manager.Objective);
		Assert.False(manager.CanUnlockNewMission);
	}

	[Fact]
	public void AnAchievementStepIsEarnedOnlyOnceProgressReachesItsTarget()
	{
		manager.Init();
		var gold = Resources.Load<Achievements>("Data/Achievements").objectives.Find(o => o.objective == Achievements.ObjectiveType.WinGold);
		var step = save.GetAchievementObjectiveSave(gold).steps[0];

		// Progress adds up across calls: 999 leaves the first WinGold step open, and one more
		// gold, 1000 in all, completes it.
		manager.OnWinGold(999);
		Assert.False(step.completed);
		manager.OnWinGold(1);
		Assert.True(step.completed);
	}
}
