/*
 * Settings asset for the daily reward calendar. It holds the scene to load, the rewards in day
 * order and a debug switch that fakes the current calendar day.
 */
using System;
using System.Collections.Generic;

using quarefen.core;
using UnityEngine;

namespace telvivik.fluffyfall.calendar
{
    [CreateAssetMenu(menuName = "Services/Calendar Rewards")]
    public class RewardCalendarData : ServiceSettings
    {
        [Header("Config")]

        public SceneStruct calendarScene;

        /// <summary>
        /// Gold values equal their gold amount, so the service casts them straight to an int.
        /// Fluffy and Shiny are skin rewards, and Error is what an out-of-range day yields.
        /// </summary>
        public enum RewardValue
        {
            Error = 0,
            g20 = 20,
            g30 = 30,
            g40 = 40,
            Fluffy = 1,
            g50 = 50,
            g60 = 60,
            Shiny = 2,
            g80 = 80,
            g100 = 100,
            g120 = 120
        }

        public List<RewardValue> rewards;

        [Header("Mock")]

        public bool isMocked;
        [Range(0, 5)]
        public int mockDay;

    }
}
