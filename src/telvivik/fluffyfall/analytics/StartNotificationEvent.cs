/*
 * Reports a notification type as an analytics custom event keyed Notification, with the
 * notificationType string as its only value, null if never assigned.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class StartNotificationEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Notification"; } }
        const string NOTIFICATIONTYPE = "Notification type";
        public string notificationType;

        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(NOTIFICATIONTYPE, notificationType);
                return dict;
            }
        }
    }
}
