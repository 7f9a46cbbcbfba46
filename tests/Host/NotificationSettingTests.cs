/*
 * Pauses once with notifications on and again after turning them off in settings, then checks the
 * reminder log and the saved global setting.
 */
using telvivik.fluffyfall.data;
using Xunit;

/// <summary>The notifications setting of the main menu's settings screen.</summary>
public class NotificationSettingTests : HostTest
{
	[Fact]
	public void WithNotificationsTurnedOffTheBackgroundSetsNoReminderAndTheSettingIsSaved()
	{
		FirstLaunch();

		var shown = Launch(ToMenu + "pause\nresume\npress Main Menu/settingsButton\nwait 1\npress notificationsButton/button\npress Settings/backButton\nwait 1\npause\n");

		// The first pause's output runs up to the second pause; only it may log a reminder.
		int on = shown.IndexOf("> pause"), off = shown.LastIndexOf("> pause");
		Assert.Contains("NOTIFICATION SERVICE :: Set for", shown.Substring(on, off - on));
		Assert.DoesNotContain("NOTIFICATION SERVICE :: Set for", shown.Substring(off));
		Assert.Equal(Settings.Notifications.Off, SavedGlobal().settings.NotificationActivated);
	}
}
