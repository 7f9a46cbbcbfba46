/*
 * Checks that suspending the app schedules a daily-reward reminder at the reward's availability
 * time and that resuming removes it. The rewards, notifications and close-handler components are
 * created, a step lets them start, and the app pause is sent through Engine.
 */
using System.Linq;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.notifications;
using telvivik.fluffyfall.reward;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

public class NotificationsTests : ComponentTest
{
	[Fact]
	public void ReminderIsScheduledOnSuspendAtTheRewardsTimeAndRemovedOnResume()
	{
		Data();
		var rewards = Make<RewardsManager>("rewardsData", Resources.Load<Rewards>("Data/Rewards"));
		Make<NotificationsManager>();
		Make<ApplicationCloseHandler>();
		// One step before the pause, so the new components have started.
		Engine.Step();

		// The daily reward just used: due again later, whatever an earlier test left in the save.
		var daily = rewards.GetReward(NotificationsManager.DAILY_REWARD);
		// Using the reward makes it due again later, which the comment above relies on.
		daily.Use();
		Engine.SendApplicationPause(true);
		var reminder = NPBinding.NotificationService.Scheduled.First();
		Assert.Equal("DailyReward", reminder.UserInfo["target"]);
		// AvailabilityTime is converted to local time for the comparison, and the two may differ
		// by at most one second either way.
		Assert.InRange((reminder.FireDate - daily.AvailabilityTime.ToLocalTime()).TotalSeconds, -1, 1);

		Engine.SendApplicationPause(false);
		// Resuming must leave no notification scheduled.
		Assert.Empty(NPBinding.NotificationService.Scheduled);
		Assert.Empty(Engine.Exceptions);
	}
}
