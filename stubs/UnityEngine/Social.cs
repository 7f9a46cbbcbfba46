// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms (the platform sign-in and
// achievements service): the local user signs in at once; every call answers through its callback
// inside the call. The service keeps the player's achievements (the highest percent reported) and best
// scores across launches, in social.json in Application.persistentDataPath; LoadAchievements answers with
// each achievement the game has on the service (SetAchievementIds) or was reported, at its kept percent
// (0 if none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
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
        static string[] achievementIds = new string[0];
        static string file;
        static Kept kept;

        /// <summary>What the service keeps for the player, read again whenever the data folder changes.</summary>
        static Kept Player
        {
            get
            {
                string f = Path.Combine(Application.persistentDataPath, "social.json");
                if (f != file) { file = f; kept = File.Exists(f) ? JsonSerializer.Deserialize<Kept>(File.ReadAllText(f)) : new Kept(); }
                return kept;
            }
        }

        static void Keep() { File.WriteAllText(file, JsonSerializer.Serialize(kept)); }

        /// <summary>Stand-in setter for the host: the game's achievements, as set up on the service.</summary>
        public static void SetAchievementIds(IEnumerable<string> ids) { achievementIds = ids.ToArray(); }

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            var achievements = Player.achievements;
            achievements[achievementID] = Math.Max(progress, achievements.TryGetValue(achievementID, out double p) ? p : 0);
            Keep();
            callback?.Invoke(true);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            var scores = Player.scores;
            scores[board] = Math.Max(score, scores.TryGetValue(board, out long best) ? best : long.MinValue);
            Keep();
            callback?.Invoke(true);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var achievements = Player.achievements;
            callback?.Invoke(achievementIds.Union(achievements.Keys).Select(id => (IAchievement)new Achievement { id = id, percentCompleted = achievements.TryGetValue(id, out double p) ? p : 0 }).ToArray());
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

        class Kept
        {
            public Dictionary<string, double> achievements { get; set; } = new Dictionary<string, double>();
            public Dictionary<string, long> scores { get; set; } = new Dictionary<string, long>();
        }

        class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed => percentCompleted >= 100;
        }
    }
}
