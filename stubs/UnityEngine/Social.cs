// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms (the platform sign-in and
// achievements service): the local user signs in at once; every call answers through its callback
// inside the call. Reported progress is kept in Social.ReportedProgress, and LoadAchievements answers
// with what was reported.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool, string> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; }
        string title { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Every ReportProgress call, in order: achievement id and percent.</summary>
        public static readonly List<KeyValuePair<string, double>> ReportedProgress = new List<KeyValuePair<string, double>>();

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            ReportedProgress.Add(new KeyValuePair<string, double>(achievementID, progress));
            callback?.Invoke(true);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var latest = new Dictionary<string, double>();
            foreach (var p in ReportedProgress) latest[p.Key] = p.Value;
            var list = new List<IAchievement>();
            foreach (var p in latest) list.Add(new Achievement { id = p.Key, percentCompleted = p.Value });
            callback?.Invoke(list.ToArray());
        }

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback?.Invoke(new IAchievementDescription[0]);
        }

        public static void ShowLeaderboardUI()
        {
        }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = true;
                callback?.Invoke(true, null);
            }
        }

        class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed => percentCompleted >= 100;
        }
    }
}
