/*
 * ScriptableObject holding global player state in a serializable Content block: onboarding step,
 * save version counters, consent flags, rate-me timing and settings. CopyContent replaces Content
 * with values taken from another GlobalData and can keep this object's current settings.
 */
using telvivik.fluffyfall.services.save;
using System;
using UnityEngine;

namespace telvivik.fluffyfall.data
{
	[CreateAssetMenu(menuName ="Data/Global")]
	public class GlobalData : ScriptableObject
	{
		public Content content;
		/// <summary>
		/// Ordered onboarding steps. Content.FTUE stays true until GatchaDone is reached.
		/// </summary>
		public enum FTUEStep : int
		{
			FirstGame = 0,
            DailyRewardCollected = 1,
			GatchaDone = 2
		}

		/// <summary>
		/// Builds a new Settings from either this object's settings (keepSettings true) or those of
		/// globalData. Every other Content field always comes from globalData. Content itself is
		/// replaced by a new instance rather than edited in place.
		/// </summary>
		internal void CopyContent(GlobalData globalData, bool keepSettings)
		{
			Settings settings;
			if (keepSettings) {
				settings = new Settings(){
					ControlType = content.settings.ControlType,
					FxLevel = content.settings.FxLevel,
					MusicLevel = content.settings.MusicLevel,
					language = content.settings.language,
					NotificationActivated = content.settings.NotificationActivated
				};
			}
			else
			{
				settings = new Settings(){
					ControlType = globalData.content.settings.ControlType,
					FxLevel = globalData.content.settings.FxLevel,
					MusicLevel = globalData.content.settings.MusicLevel,
					language = globalData.content.settings.language,
					NotificationActivated = globalData.content.settings.NotificationActivated
				};
			}
			
			content = new Content()
			{
				authenticationRefused = globalData.content.authenticationRefused,
				FTUEStep = globalData.content.FTUEStep,
				firstMissionCollected = globalData.content.firstMissionCollected,
				isEULAAccepted = globalData.content.isEULAAccepted,
				isGDPRAccepted = globalData.content.isGDPRAccepted,
				lastCloudSaveVersion = globalData.content.lastCloudSaveVersion,
				lastLocalSaveVersion = globalData.content.lastLocalSaveVersion,
				timeBetweenRateMePopups = globalData.content.timeBetweenRateMePopups,
				rateMeIsActivated = globalData.content.rateMeIsActivated,
				settings = settings
			};
		}

		[Serializable]
		public class Content
		{
			public FTUEStep FTUEStep = FTUEStep.FirstGame;
			public bool firstMissionCollected = false;
			public bool authenticationRefused = false;
			public int lastCloudSaveVersion;
			public int lastLocalSaveVersion;

			[Header("Settings")]
			public Settings settings;

			public float timeBetweenRateMePopups = 1800;
			[Obsolete("USE REMOTE SETTINGS, DO NOT USE THIS ANYMORE")]
			public bool rateMeIsActivated = true;

            public bool isEULAAccepted = true;
            public bool isGDPRAccepted = true;

			/// <summary>
			/// True at FirstGame and DailyRewardCollected, false only at GatchaDone.
			/// </summary>
			public bool FTUE { get { return FTUEStep != FTUEStep.GatchaDone; } }
		}

	}
}
