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
}
