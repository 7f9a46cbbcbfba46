using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using telvivik.fluffyfall.services.save;
using quarefen.core;
using quarefen.services.analytics;
using telvivik.fluffyfall.reward;
using VoxelBusters.NativePlugins;
using telvivik.fluffyfall.analytics;

namespace telvivik.fluffyfall.notifications {

    /// <summary>
    /// Notifications manager main class, manage local notifications
    /// </summary>
    public class NotificationsManager : MonoBehaviour
    {
		public static string DAILY_REWARD = "DAILY";

		// Singleton
		private static NotificationsManager instance = null;
		/// <summary>
		/// Lazy lookup falls back to a scene search when Awake has not yet run; it returns null,
		/// with a warning, if no instance exists.
		/// </summary>
		public static NotificationsManager Instance {
			get {
				if(!instance) {
					instance = FindObjectOfType<NotificationsManager>();
					if(!instance)
						Kilogger.Warn("There is no NotificationsManager but one script is trying to access it");
				}
				return instance;
			}
		}

		/// <summary>
		/// A second instance destroys its whole GameObject, so the launch event is subscribed only
		/// once, by the instance that stays, even if Instance found it before its Awake.
		/// </summary>
		void Awake()
		{
			if(instance != null && instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
			else
			{
				instance = this;
				NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
				Kilogger.Debug("NOTIFICATION SERVICE :: AWAKE REGISTERED");
			}
		}

		bool IsInitialized = false;

		public void		Init()
		{
			IsInitialized = true;
			Kilogger.Debug("NOTIFICATION SERVICE :: INIT DONE");
		}

        /// <summary>
        /// Notification handler function
        /// </summary>
        /// <param name="_notification">Notification which was sended</param>
		private void DidLaunchWithLocalNotificationEvent (CrossPlatformNotification _notification)
		{
			Kilogger.Debug("NOTIFICATION SERVICE :: STARTED FROM NOTIFICATION");
			// The target key is written by GenericNotification; a notification without it leaves
			// target null, and the Equals calls below would then throw.
			string target = _notification.UserInfo["target"] as string;

			// let's first analyze what came in.
			if (target.Equals("DailyReward")) {
				Services.GetService<AnalyticsService>().SendEvent(new StartNotificationEvent() { notificationType = target});
				return; // What we dispatched is not targeted, end here.
			}

			else if (target.Equals("DailyReward+1")) {
				Services.GetService<AnalyticsService>().SendEvent(new StartNotificationEvent() { notificationType = target});
				return; // What we dispatched is not targeted, end here.
			}

			else if (target.Equals("DailyReward+4")) {
				Services.GetService<AnalyticsService>().SendEvent(new StartNotificationEvent() { notificationType = target});
				return; // What we dispatched is not targeted, end here.
			}

			else {
				Kilogger.Debug("unknown target : " + target);
				return;
			}
        }

        /// <summary>
        /// Core function for registering notification
        /// </summary>
        /// <param name="date">Notification timer</param>
        /// <param name="header">Notification's header</param>
        /// <param name="body">Notification's body</param>
		public void RegisterForNotification(DateTime date, string header, string body)
		{
			if (Services.GetService<SaveService>().Global.content.settings.NotificationActivated == data.Settings.Notifications.On)
			{
				if (!IsInitialized)
				{
					Init();
				}

				// The delay is measured against UTC, so callers must pass a UTC date. Past dates
				// schedule nothing.
				double timer = (date - System.DateTime.UtcNow).TotalSeconds;

				if (timer < 0)
				{
					Kilogger.Debug("Reward already available, no need for notification");
					return; // Reward already available.
				}

				// A delay of 60 seconds or less is pushed back by a minute; for example, 30 s
				// becomes 90 s.
				if (timer <= 60)
				{
					timer += 60;
				}

				// All three reminders are scheduled on every call, and nothing shown here cancels
				// earlier ones.
				CreateDailyNotification(timer, header, body);
				CreateDaily72Notification(timer, header, body);
				CreateDaily168Notification(timer, header, body);
			}
		}

        /// <summary>
        /// Unsubscribe function
        /// </summary>
		public void UnsubscribeNotifications()
		{
			Kilogger.Debug ("Unregistered for notifications");

			if (!IsInitialized)
			{
				Init();
			}
			NPBinding.NotificationService.CancelAllLocalNotifications();
		}

        /// <summary>
        /// Subscribe function
        /// </summary>
		public void SubscribeNotifications()
		{
			// This runs the unsubscribe path first so that earlier reminders are removed and Init
			// has been done before the reward is queried.
			UnsubscribeNotifications();
			
			Reward reward = RewardsManager.Instance.GetReward(DAILY_REWARD); // Necessary to avoid receiving notification when starting game later than next reward.
			RegisterForNotification(reward.AvailabilityTime, data.DataManager.Instance.Translation["NOTIFICATION DAILY REWARD HEADER"], data.DataManager.Instance.Translation["NOTIFICATION DAILY REWARD BODY"]);

			Kilogger.Debug ("Registered for notifications");
		}

        /// <summary>
        /// Notification building function
        /// </summary>
        /// <param name="timer">Time before displaying notification</param>
        /// <param name="header">Notification's header</param>
        /// <param name="body">Notification's body</param>
		private void CreateDailyNotification(double timer, string header, string body)
		{
			// The delay came from UTC but is added to local Now; the result is the same instant,
			// expressed in local time.
			DateTime fireDate = System.DateTime.Now.AddSeconds(timer);
			Kilogger.Debug("NOTIFICATION SERVICE :: Set for " + fireDate);
			GenericNotification(fireDate, header, body, "DailyReward");
		}

        /// <summary>
        /// Notification building function after X time
        /// </summary>
        /// <param name="timer">Notification's timer</param>
        /// <param name="header">Notification's header</param>
        /// <param name="body">Notification's body</param>
		private void CreateDaily72Notification(double timer, string header, string body)
		{
			// The timer argument is not used here. The fire time is 72 hours from now, minus the
			// seconds since the app started.
			var fireDate = System.DateTime.Now
				.AddHours(72)			// add 72 hours to today's exact time
				.AddSeconds(-Time.time);
			Kilogger.Debug("NOTIFICATION SERVICE :: Set for " + fireDate);
			GenericNotification(fireDate, header, body, "DailyReward+1");
		}

        /// <summary>
        /// Notification building function after X time
        /// </summary>
        /// <param name="timer">Notification's timer</param>
        /// <param name="header">Notification's header</param>
        /// <param name="body">Notification's body</param>
		private void CreateDaily168Notification(double timer, string header, string body)
		{
			// As above, this fires 168 hours from now, minus the app's running time, whatever the
			// timer argument is.
			DateTime fireDate = System.DateTime.Now
				.AddHours(168)			// add 168 hours to today's exact time
				.AddSeconds(-Time.time);
			Kilogger.Debug("NOTIFICATION SERVICE :: Set for " + fireDate);
			GenericNotification(fireDate, header, body, "DailyReward+4");
		}

        /// <summary>
        /// Generic notification function
        /// </summary>
        /// <param name="time">Notification's timer</param>
        /// <param name="header">Notification's header</param>
        /// <param name="body">Notification's body</param>
        /// <param name="target">Notification's name destination</param>
		private void GenericNotification(DateTime time, string header, string body, string target)
		{
			// Specify the user info which you will get in notification callback
			System.Collections.IDictionary userInfo = new Dictionary<string, string>();
			userInfo["target"] = target;

			// for setting iOS specific notification properties
			CrossPlatformNotification.iOSSpecificProperties iOSProperties = new CrossPlatformNotification.iOSSpecificProperties();
			iOSProperties.HasAction = true;
			iOSProperties.AlertAction = header;

			// for setting android specific notification properties
			CrossPlatformNotification.AndroidSpecificProperties androidProperties = new CrossPlatformNotification.AndroidSpecificProperties();
			androidProperties.ContentTitle = header;
			androidProperties.TickerText = body;
			androidProperties.LargeIcon = "Notification_Icon.png";

			// create notification with all the properties
			var notification = new CrossPlatformNotification();

			notification.AlertBody = body;
			notification.FireDate  = time;
			// Each reminder fires once. Repeats come only from RegisterForNotification being
			// called again.
			notification.RepeatInterval = eNotificationRepeatInterval.NONE;
			notification.UserInfo  = userInfo;
			notification.SoundName = "Notification.mp3";

			notification.iOSProperties = iOSProperties;
			notification.AndroidProperties = androidProperties;

			// schedule notification
			NPBinding.NotificationService.ScheduleLocalNotification(notification);
		}

    }
}
