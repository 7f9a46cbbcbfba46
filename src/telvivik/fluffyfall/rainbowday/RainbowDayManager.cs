/*
 * Works out the next rainbow day from remote data and reports whether today is that day. The
 * result is the earliest date from today on, taken from two sources: a JSON list of dd/MM/yyyy
 * dates and the next occurrence of a cron schedule. A source that throws is logged and skipped. If
 * neither source yields a date, the result stays DateTime.MaxValue, so IsRainbowDay is false. A
 * single scene instance is kept, and Instance searches the scene when none is registered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using quarefen.core.remote;
using NCrontab;
using UnityEngine;

namespace telvivik.fluffyfall.rainbowday
{
    public class RainbowDayManager : MonoBehaviour
    {
        private static RainbowDayManager instance;

        public static RainbowDayManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<RainbowDayManager>();
                    if (!instance) Kilogger.Warn("There is no RainbowDayManager but one script is trying to access it");
                }

                return instance;
            }
        }

        /// <summary>
        /// The first instance to wake stays registered. A later duplicate destroys its whole
        /// GameObject.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
            {
                if (instance != this) Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }

        /// <summary>
        /// NextRainbowDay is always a date at midnight, so comparing it with today's date is an
        /// exact day match.
        /// </summary>
        public bool IsRainbowDay => NextRainbowDay == DateTime.Now.Date;

        public DateTime NextRainbowDay
        {
            get
            {
                // MaxValue stands for "no date found", so any real date replaces it.
                var returnValue = DateTime.MaxValue;

                try
                {
                    var data = RemoteModels.GetRemoteModel<RainbowDaysRemoteData>();
                    var specificRainbowDays = JsonUtility.FromJson<SpecificRainbowDays>(data.SpecificRainbowDays);
                    // Keeps the smallest listed date that is not before today. For example, with
                    // listed days on the 1st, 10th and 20th and today the 15th, the result is the
                    // 20th.
                    foreach (var rainbowday in specificRainbowDays.RainbowDays)
                        if (rainbowday <= returnValue)
                            if (rainbowday >= DateTime.Now.Date)
                                returnValue = rainbowday;
                }
                catch
                {
                    var data = RemoteModels.GetRemoteModel<RainbowDaysRemoteData>();
                    Kilogger.Debug(
                        $"RAINBOW DAY MANAGER :: '{data.SpecificRainbowDays}' COULD NOT READ SPECIFIC RAINBOW DAYS, PURSUING...");
                }

                try
                {
                    var data = RemoteModels.GetRemoteModel<RainbowDaysRemoteData>();
                    var schedule = CrontabSchedule.Parse(data.RainbowCrontab);
                    // Starting from the minute before today's midnight lets today count as an
                    // occurrence, from its midnight on, and no time of yesterday does.
                    var cronDate = schedule.GetNextOccurrence(DateTime.Now.Date.AddMinutes(-1)).Date;

                    // The cron date wins only if it is strictly earlier. For example, if the list
                    // gives the 20th and cron gives the 18th, the result is the 18th.
                    if (returnValue > cronDate)
                    {
                        Kilogger.Debug("RAINBOW DAY MANAGER :: next occurence is in less days than next specific");
                        returnValue = cronDate;
                    }
                }
                catch
                {
                    var data = RemoteModels.GetRemoteModel<RainbowDaysRemoteData>();
                    Kilogger.Warn($"RAINBOW DAY MANAGER :: '{data.RainbowCrontab}' CRON COULD NOT BE READ, PURSUING...");
                }

                return returnValue;
            }
        }

        /// <summary>
        /// This is negative during the rainbow day itself, because NextRainbowDay is then today's
        /// midnight, which has already passed.
        /// </summary>
        public TimeSpan TimeToRainbowDay => NextRainbowDay - DateTime.Now;

        public TimeSpan TimeToRainbowEnd
        {
            get
            {
                var now = DateTime.Now;
                // Time left until the next midnight. At 18:30 this is 5h30m.
                var end = now.Date.AddDays(1);
                return end - DateTime.Now;
            }
        }

        [Serializable]
        public class SpecificRainbowDays
        {
            /// <summary>
            /// Filled by JsonUtility from a field of the same name, so the JSON key must be
            /// "rainbowDays".
            /// </summary>
            public List<string> rainbowDays;

            public List<DateTime> RainbowDays
            {
                get
                {
                    var returnValue = new List<DateTime>();

                    // The format must match exactly, with two-digit day and month. A value such as
                    // "5/3/…" is rejected. Bad entries are warned about and dropped, so they do
                    // not discard the rest of the list.
                    foreach (var date in rainbowDays)
                        if (DateTime.TryParseExact(date, "dd/MM/yyyy", CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out var time))
                            returnValue.Add(time);
                        else
                            Kilogger.Warn($"RAINBOW DAY MANAGER :: {date} WAS NOT RECOGNISED AS A VALID RAINBOW DAY");

                    return returnValue;
                }
            }
        }
    }
}
