/*
 * Wraps the platform social local user's sign-in. It stores one caller callback and races a 15 s
 * real-time timeout coroutine, run on a caller-supplied MonoBehaviour, against the platform's
 * answer.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace telvivik.fluffyfall.user
{
    public class ApplicationUser
    {
        private Action<bool, string> callback;
        private MonoBehaviour parent;
        private Coroutine timeoutCoroutine;
    
        public bool IsAuthenticated => Social.localUser.authenticated;
        /// <summary>
        /// Records only the success flag of the most recent platform callback, unlike
        /// IsAuthenticated, which reads the live platform state.
        /// </summary>
        public bool HasBeenAuthenticated { get; private set; }

        public ILocalUser SocialUser => Social.localUser;
    
        public void Authenticate(MonoBehaviour parent, Action<bool, string> callback)
        {
            // A repeated call cancels the pending timeout on the previous parent before replacing
            // it.
            if (timeoutCoroutine != null) { this.parent.StopCoroutine(timeoutCoroutine); }
            this.parent = parent;
            this.callback = callback;
        
            Kilogger.Info("APPLICATION USER :: Starting user authentication");
            // Started first, as the platform may answer at once; AuthenticateCallback stops it.
            timeoutCoroutine = parent.StartCoroutine(AuthenticationTimeout());
            Social.localUser.Authenticate(AuthenticateCallback);
        }

        IEnumerator AuthenticationTimeout()
        {
            // Real-time wait, so the 15 s timeout still elapses when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(15);
            callback?.Invoke(false, "TIMED OUT");
        }

        private void AuthenticateCallback(bool success, string message)
        {
            Kilogger.Info("APPLICATION USER :: Authentication callback with result : " 
                          + success + ", message : " + message);
            if (timeoutCoroutine != null) { parent.StopCoroutine(timeoutCoroutine); }
            HasBeenAuthenticated = success;
            // Reports success if the callback succeeded or the platform already considers the user
            // signed in.
            callback?.Invoke(success || Social.localUser.authenticated, message);
        }
    }
}
