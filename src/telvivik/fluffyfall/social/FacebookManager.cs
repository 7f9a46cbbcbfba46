/*
 * Wraps Facebook SDK start-up behind a scene singleton. Init starts the SDK when needed and
 * reports the outcome to the caller. The report comes immediately if the SDK is already
 * initialized, otherwise through InitCallback.
 */
using System;
using UnityEngine;
using Facebook.Unity;

namespace telvivik.fluffyfall.social
{
	public class FacebookManager : MonoBehaviour {

		private static FacebookManager instance = null ;
		private Action<bool> initCallback;

		public static FacebookManager Instance{
			get {
				if(!instance){
					instance = FindObjectOfType (typeof(FacebookManager)) as FacebookManager;
					if (!instance)
						Kilogger.Warn ("There is no FacebookManager but one script is trying to access it");
				}
				return instance;
			}
		}

		void Awake()
		{
			if (instance != null && instance != this) {
				Destroy (gameObject);
			} else {
				instance = this ;
			}
		}

		/// <summary>
		/// The callback is stored before FB.Init so that InitCallback can report to it. A later
		/// Init call replaces it.
		/// </summary>
		public void Init(Action<bool> callback)
		{
			initCallback = callback;

			if(!FB.IsInitialized)
				FB.Init(InitCallback, OnHideUnity);
			else
			{
				FB.ActivateApp();
				if (callback != null)
					callback (true);
			}
		}

		void InitCallback ()
		{
			if (FB.IsInitialized) {
				FB.ActivateApp ();
				if (initCallback != null)
					initCallback (true);
			} else {
				Kilogger.Debug ("Failed to Initialize the Facebook SDK");
				if(initCallback != null)
					initCallback(false);
			}
		}

		void OnHideUnity (bool isGameShown)
		{
			//called when to bring back our unity game or to hide it to log in facebook
		}
	}
}
