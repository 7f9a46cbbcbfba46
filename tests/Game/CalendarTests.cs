/*
 * Tests that the reward calendar pays each day of its configured week in turn and then starts
 * over. The private GenerateReward is called by reflection. Each round moves the last claim date
 * to yesterday, so a reward is due.
 */
using System;
using System.Reflection;
using quarefen.core;
using telvivik.fluffyfall.calendar;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.skins;
using UnityEngine;
using Xunit;
using Value = telvivik.fluffyfall.calendar.RewardCalendarData.RewardValue;

public class CalendarTests : GameTest
{
	[Fact]
	public void TheCalendarWeekPaysWhatItsDaysSayOncePerDayAndStartsOver()
	{
		DataManager.Instance.skins = Resources.Load<FluffiesSkins>("Data/Skins");
		var calendar = Services.GetService<RewardCalendarService>();
		var generate = typeof(RewardCalendarService).GetMethod("GenerateReward", BindingFlags.Instance | BindingFlags.NonPublic);
		var week = Services.GetServiceSettings<RewardCalendarData>().rewards;

		// The loop runs to week.Count inclusive, so the last pass checks the wrap. With a
		// seven-day week, pass 7 must give index 0 and day 0's reward again.
		for (int day = 0; day <= week.Count; day++)
		{
			Save.UpdateLastClaimDate(DateTime.Now.AddDays(-1));
			Assert.True(calendar.HasARewardToClaim);
			var reward = (RewardCalendarValue)generate.Invoke(calendar, null);
			Assert.Equal(day % week.Count, reward.rewardIndex);
			Assert.Equal(week[day % week.Count], reward.rewardValue);
			int gold = Save.Gold, shinies = Save.GetShinyCount(), skins = Save.GetSkinCount();

			calendar.OnRewardClaimed(reward);

			Assert.False(calendar.HasARewardToClaim);
			bool skinDay = reward.rewardValue == Value.Fluffy || reward.rewardValue == Value.Shiny;
			// On gold days the reward value's integer is the gold paid. Skin days pay no gold.
			Assert.Equal(skinDay ? 0 : (int)reward.rewardValue, Save.Gold - gold);
			// A shiny day may upgrade a plain skin the player owns instead of adding one.
			Assert.Equal(reward.rewardValue == Value.Fluffy ? 1 : 0, reward.rewardValue == Value.Shiny ? 0 : Save.GetSkinCount() - skins);
			// Only a Shiny day raises the shiny count, by exactly one.
			Assert.Equal(reward.rewardValue == Value.Shiny ? 1 : 0, Save.GetShinyCount() - shinies);
		}
	}
}
