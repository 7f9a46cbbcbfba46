// Stand-in for VoxelBusters Cross-Platform Native Plugins' local notifications (NPBinding,
// NotificationService, CrossPlatformNotification, eNotificationRepeatInterval): nothing is shown;
// scheduled notifications are kept in NotificationService.Scheduled (CancelAllLocalNotifications
// empties it), and the launch event is never raised.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
    public enum eNotificationRepeatInterval { NONE }

    public class CrossPlatformNotification
    {
        public string AlertBody { get; set; }
        public DateTime FireDate { get; set; }
        public eNotificationRepeatInterval RepeatInterval { get; set; }
        public IDictionary UserInfo { get; set; }
        public string SoundName { get; set; }
        public iOSSpecificProperties iOSProperties { get; set; }
        public AndroidSpecificProperties AndroidProperties { get; set; }

        public class iOSSpecificProperties
        {
            public bool HasAction { get; set; }
            public string AlertAction { get; set; }
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }
            public string TickerText { get; set; }
            public string LargeIcon { get; set; }
        }
    }

    public class NotificationService
    {
        public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);

        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent { add { } remove { } }

        /// <summary>The scheduled notifications, in order; a notification's id is its position here plus one.</summary>
        public readonly List<CrossPlatformNotification> Scheduled = new List<CrossPlatformNotification>();

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            Scheduled.Add(notification);
            return Scheduled.Count.ToString();
        }

        public void CancelAllLocalNotifications()
        {
            Scheduled.Clear();
        }
    }

    public static class NPBinding
    {
        public static NotificationService NotificationService { get; } = new NotificationService();
    }
}
