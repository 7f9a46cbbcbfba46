/*
 * Chooses the active analytics providers from serialized flags that remote settings can override
 * at init, then forwards custom events to each enabled provider. A header event, when set, is
 * refreshed before every send, and its values are merged into Unity event payloads. A session
 * event can be stored and sent later through the same path. RemoteSettingsService must be
 * available from Services when DoInit runs.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using quarefen;
using quarefen.core;
using quarefen.services;
using quarefen.services.remote;

namespace quarefen.services.analytics
{
    /// <summary>
    /// The serialized flags are the defaults, and the three constants are the remote-setting keys
    /// that can override them.
    /// </summary>
    public class AnalyticsServiceData : ServiceSettings
    {
        public const string USE_UNITY_ANALYTICS = "USE_UNITY_ANALYTICS";
        public const string USE_FIREBASE_ANALYTICS = "USE_FIREBASE_ANALYTICS";
        public const string USE_AMPLITUDE_ANALYTICS = "USE_AMPLITUDE_ANALYTICS";

        [Header("Analytics Providers")] 
        public bool useUnityAnalytics;
        public bool useFirebaseAnalytics;
        public bool useAmplitudeAnalytics;

        [Header("Amplitude data")] 
        public string AmplitudeAPIKey;
    }

    public class AnalyticsService : Service<AnalyticsServiceData>
    {
        protected override void DoInit()
        {
            RemoteSettingsService remoteSettingsService = Services.GetService<RemoteSettingsService>();
            // Each flag keeps its serialized value unless remote settings return a non-null entry
            // for its key, whose bool then wins; for example, useUnityAnalytics set true locally
            // with remote USE_UNITY_ANALYTICS false ends up false.
            settings.useFirebaseAnalytics = remoteSettingsService[AnalyticsServiceData.USE_FIREBASE_ANALYTICS] == null
                ? settings.useFirebaseAnalytics
                : remoteSettingsService[AnalyticsServiceData.USE_FIREBASE_ANALYTICS].GetBool();
            settings.useUnityAnalytics = remoteSettingsService[AnalyticsServiceData.USE_UNITY_ANALYTICS] == null
                ? settings.useUnityAnalytics
                : remoteSettingsService[AnalyticsServiceData.USE_UNITY_ANALYTICS].GetBool();
            settings.useAmplitudeAnalytics = remoteSettingsService[AnalyticsServiceData.USE_AMPLITUDE_ANALYTICS] == null
                ? settings.useAmplitudeAnalytics
                : remoteSettingsService[AnalyticsServiceData.USE_AMPLITUDE_ANALYTICS].GetBool();

            // This runs after the remote overrides, so the remote value decides whether Amplitude
            // is initialised.
            if (settings.useAmplitudeAnalytics)
            {
                InitialiseAmplitude(); 
            } 
        }

        private void InitialiseAmplitude()
        {
        }

        /// <summary>
        /// Whatever is stored here is sent by SendSessionEvent through SendEvent, which returns
        /// early if it is null.
        /// </summary>
        public AnalyticsCustomEvent SessionEvent { get; set; }

        public void SetSessionEvent(AnalyticsCustomEvent ae)
        {
            SessionEvent = ae;
        }

        public void SendSessionEvent()
        {
            SendEvent(SessionEvent);
        }
        
        // =============================================
        // ANALYTICS USER PROPERTIES
        // =============================================
        
        // Set a dimension/ user property

        public void SetUserProperty(string key, int value)
        {
            // None of the SetUserProperty overloads passes key or value on; each one logs and then
            // warns once per enabled provider.
            Kilogger.Debug("ANALYTICS MANAGER :: SETTING USER PROPERTY");
            if (settings.useFirebaseAnalytics)
            {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR FIREBASE NOT YET IMPLEMENTED");
            }
            
            if (settings.useUnityAnalytics) {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR UNIY NOT YET IMPLEMENTED");
            }
        }

        public void SetUserProperty(string key, string value)
        {
            Kilogger.Debug("ANALYTICS MANAGER :: SETTING USER PROPERTY");
            if (settings.useFirebaseAnalytics)
            {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR FIREBASE NOT YET IMPLEMENTED");
            }
            
            if (settings.useUnityAnalytics) {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR UNIY NOT YET IMPLEMENTED");
            }
        }
        
        
        public void SetUserProperty(string key, double value)
        {
            Kilogger.Debug("ANALYTICS MANAGER :: SETTING USER PROPERTY");
            if (settings.useFirebaseAnalytics)
            {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR FIREBASE NOT YET IMPLEMENTED");
            }
            
            if (settings.useUnityAnalytics) {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR UNIY NOT YET IMPLEMENTED");
            }
        }

        public void SetUserProperty(string key, float value)
        {
            Kilogger.Debug("ANALYTICS MANAGER :: SETTING USER PROPERTY");
            if (settings.useFirebaseAnalytics)
            {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR FIREBASE NOT YET IMPLEMENTED");
            }
            
            if (settings.useUnityAnalytics) {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR UNIY NOT YET IMPLEMENTED");
            }
        }

        public void SetUserProperty(string key, long value)
        {
            Kilogger.Debug("ANALYTICS MANAGER :: SETTING USER PROPERTY");
            if (settings.useFirebaseAnalytics)
            {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR FIREBASE NOT YET IMPLEMENTED");
            }
            
            if (settings.useUnityAnalytics) {
                Kilogger.Warn("ANALYTICS MANAGER :: USER PROPERTIES FOR UNIY NOT YET IMPLEMENTED");
            }
        }


        // =============================================
        // ANALYTICS EVENTS
        // SEND CUSTOM EVENTS
        // =============================================
        public AnalyticsCustomEvent Header { get; set; }

        /// <summary>
        /// Fans one event out to every enabled provider in the fixed order Firebase, Unity,
        /// Amplitude.
        /// </summary>
        public void SendEvent(AnalyticsCustomEvent ae)
        {
            Kilogger.Debug("ANALYTICS MANAGER :: SENDING ANALYTICS EVENT");
            
            // A null event is dropped after the debug log, before the header is touched.
            if (!ae)
                return;
			
            // The header is refreshed before any provider reads it, so merged header values
            // reflect the moment of sending.
            if(Header)
                Header.UpdateEvent();
            
            if (settings.useFirebaseAnalytics)
            {
                FirebaseAnalytics_SendEvent(ae);
            }
            if (settings.useUnityAnalytics) {
                UnityAnalytics_SendEvent(ae);
            }
            if (settings.useAmplitudeAnalytics) {
                AmplitudeAnalytics_SendEvent(ae);
            }

        }

        public void UnityAnalytics_SendEvent(AnalyticsCustomEvent ae) {
            // ValuesWithHeader puts the header's values together with the event's, and the
            // AnalyticsResult returned by Analytics.CustomEvent is only logged.
            AnalyticsResult result = Analytics.CustomEvent(ae.EventKey, ae.ValuesWithHeader(Header));
            Kilogger.Debug("ANALYTICS MANAGER :: ANALYTICS SENT " + result);
        }

        public void FirebaseAnalytics_SendEvent(AnalyticsCustomEvent ae) {
        }

        public void AmplitudeAnalytics_SendEvent(AnalyticsCustomEvent ae) {
        }
        
        /// <summary>
        /// Replaces spaces with underscores, so "level start" becomes "level_start".
        /// </summary>
        private string FormatStringForFirebase(string s)
        {
            return s.Replace(' ', '_');
        }
		
    }
}
