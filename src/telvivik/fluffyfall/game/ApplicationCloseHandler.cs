using System;
using quarefen.core;
using quarefen.services.analytics;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.notifications;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using UnityEngine;

namespace telvivik.fluffyfall.game
{
	/// <summary>
	/// ApplicationCloseHandler this script is reponsible for handliing a few actions
	///  - it's used to save the game on all quit type
	///  - it reports the session analytics when the game is suspended
	/// </summary>
	public class ApplicationCloseHandler : MonoBehaviour
	{
        /// <summary>
        /// Contains the time of the last resume
        /// </summary>
        private float resumeTime;
		
		/// <summary>
		/// Contains the instance of the current ApplicationCloseHandler.
		/// </summary>
		private static ApplicationCloseHandler instance;
		/// <summary>
		/// When the application is paused or resume
		/// </summary>
		public event Action<bool> OnPause;
		/// <summary>
		/// When the application gains or loses focus
		/// </summary>
		public event Action<bool> OnFocus;
		/// <summary>
		/// OnQuit call when the application quit
		/// </summary>
		public event Action OnQuit;
		
		const string TOTAL_TIME_PLAYED = "TOTAL_TIME_PLAYED";
		/// <summary>
		/// Getter of the instance of the current ApplicationCloseHandler.
		/// </summary>
		public static ApplicationCloseHandler Instance
		{
			get
			{
				if (!instance)
				{
					instance = FindObjectOfType<ApplicationCloseHandler>();
					if (!instance)
					{
						Kilogger.Warn("There is no ApplicationCloseHandler but one script is trying to access it");
					}
				}

				return instance;
			}
		}

		/// <summary>
		/// Awake registers this handler as the single instance.
		/// </summary>
		void Awake()
		{
			// Only the first handler kept; a duplicate destroys its whole GameObject so suspend
			// and quit are never handled twice.
			if (instance != null)
			{
				if (instance != this)
                {
					Destroy(gameObject);
                }
			}
			else
            {
				instance = this;
            }
		}
		
		#region EventsManagement
		/// <summary>
		/// Call when the game is quit
		/// </summary>
		private void OnApplicationQuit()
		{
			Kilogger.Debug("ON APPLICATION QUIT");
			// Quitting follows the same save and report path as pausing, and listeners are told
			// only after that.
			OnSuspend();
            if (OnQuit != null)
            {
                OnQuit();
            }
		}

        /// <summary>
        /// Sends the session event and then replaces it with a fresh one, so every suspend reports
        /// only the time since the last resume.
        /// </summary>
        private void ReportSessionAnalytics(float timeReport)
        {
            //analytics
			var saveService = Services.GetService<SaveService>();
			var analyticsService = Services.GetService<AnalyticsService>();
			
			SessionEvent sessionEvent = analyticsService.SessionEvent as SessionEvent;
			// Time and gold are filled in only when both the session event and the save exist, but
			// the event is still sent either way.
			if (sessionEvent && saveService.Save)
			{
				sessionEvent.time = timeReport;
				sessionEvent.goldRemaining = saveService.Save.Gold;
			}
			
			analyticsService.SendSessionEvent();	
			analyticsService.SetSessionEvent(new SessionEvent());
			
			
			if (AdsManager.Instance)
			{
				analyticsService.SendEvent(AdsManager.Instance.AdsAvailability);															
				// Reset after sending so that ad availability is counted per session.
				AdsManager.Instance.AdsAvailability = new AdsAvailability();
			}
			
            //Challenge session analytics
            var challengeService = Services.GetService<ChallengeService>();
            if (challengeService.ChallengeEvent != null)
            {
                analyticsService.SendEvent(challengeService.ChallengeEvent);
                // Cleared after sending so the same challenge event is not reported again on the
                // next suspend.
                challengeService.ChallengeEvent = null;
            }
        }
		#endregion
		
		
		#region Suspend Manegment
		/// <summary>
		/// Call when the game is paused
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
            {
				OnSuspend();
            }
            else
            {
                // This marks the start of the next session; for example a resume at 120 s followed
                // by a pause at 300 s reports 180 s.
                resumeTime = Time.time;

                //notifications
                NotificationsManager.Instance.UnsubscribeNotifications();
            }
			if (OnPause != null)
			{
				OnPause(pauseStatus);
			}
		}
		/// <summary>
		/// Call when the game is focused not focused
		/// </summary>
		private void OnApplicationFocus(bool hasFocus)
		{
			if (OnFocus != null)
			{
				OnFocus(hasFocus);
			}
		}
		/// <summary>
		/// Call when the game is being suspended
		/// </summary>
		private void OnSuspend()
        {
			var saveService = Services.GetService<SaveService>();
			// Notifications are scheduled while the app is in the background and removed again on
			// resume and when the menu loads.
			NotificationsManager.Instance.SubscribeNotifications();
			
			ReportSessionAnalytics(Time.time - resumeTime);
			
            // Saving comes last so that the session has already been reported before the game is
            // written.
            saveService.SaveGame((bool success) =>
            {
				Kilogger.Debug("SAVED GAME ON  APPLICATION SUSPEND : " + success);
            }, true);
		}
		#endregion
	}
}
