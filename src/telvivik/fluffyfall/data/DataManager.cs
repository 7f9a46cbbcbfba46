using System;
using quarefen.core;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.user;
using UnityEngine;

namespace telvivik.fluffyfall.data
{
    /// <summary>
    /// Holds the game's static data (translation, skins catalogue) and the player's platform
    /// account: sign-in and the best-score leaderboard.
    /// </summary>
    public class DataManager : MonoBehaviour
    {
        private const string AUTHENTICATION_FAILED = "AUTHENTICATION FAILED";

        private static DataManager instance;

        public static DataManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<DataManager>();
                }
                return instance;
            }
        }

        public I18nTranslation translation;
        public FluffiesSkins skins;

        private readonly ApplicationUser applicationUser = new ApplicationUser();

        public I18nTranslation Translation => translation;

        public FluffiesSkins Skins => skins;

        public bool IsUserAuthenticated => applicationUser.IsAuthenticated;

        /// <summary>
        /// Raised after each successful sign-in.
        /// </summary>
        public event Action OnUserSignedIn;

        void Awake()
        {
            if (!instance)
            {
                instance = this;
            }
        }

        /// <summary>
        /// Called before the global save loads: texts read meanwhile are in English until the saved
        /// or the device's language is set.
        /// </summary>
        public void Init()
        {
            instance = this;
            translation.SetLanguage(Settings.Language.eng);
        }

        /// <summary>
        /// The sign-in attempted at launch. The callback gets the success, an error (null on
        /// success) and the platform's message.
        /// </summary>
        public void AuthenticateUser(Action<bool, string, string> callback)
        {
            applicationUser.Authenticate(this, (success, message) =>
            {
                if (success)
                {
                    OnUserSignedIn?.Invoke();
                }
                callback?.Invoke(success, success ? null : AUTHENTICATION_FAILED, message);
            });
        }

        /// <summary>
        /// A sign-in the player asked for. Its success lifts the refusal that made launches skip
        /// sign-in.
        /// </summary>
        public void UserRequestedAuthentication(Action<bool, string> callback)
        {
            applicationUser.Authenticate(this, (success, message) =>
            {
                if (success)
                {
                    Services.GetService<SaveService>().Global.content.authenticationRefused = false;
                    OnUserSignedIn?.Invoke();
                }
                callback?.Invoke(success, message);
            });
        }

        /// <summary>
        /// Keeps the round's score as the best score when it beats it, and reports the best score to
        /// the leaderboard when signed in. The caller saves the game afterwards.
        /// </summary>
        public void StoreScore(float score)
        {
            var save = Services.GetService<SaveService>().Save;
            if ((int)score > save.BestScore)
            {
                save.BestScore = (int)score;
            }

            if (IsUserAuthenticated)
            {
                Social.ReportScore(save.BestScore, SocialData.LeaderboardID, success =>
                {
                    Kilogger.Info("DATA MANAGER :: SCORE REPORTED " + success);
                });
            }
        }
    }
}
