/*
 * Defines the common contract for an ad provider: subclasses implement setup, availability checks,
 * rewarded and non-rewarded display, lifecycle hooks and purchase reporting. They report display
 * outcomes through the protected helpers, which raise the matching events for whoever subscribed.
 * The helpers do nothing when no handler is attached.
 */
using UnityEngine;

namespace telvivik.fluffyfall.ads
{
	public abstract class AdsAgency
	{
		public enum MoreGamesStatus
		{
			NOT_AVAILABLE = 0,
			AVAILABLE,
			AVAILABLE_WITH_NEW_GAMES
		}

		public abstract void Init( System.Action<bool> initCallback);

		public abstract bool IsAvailable(AdsVideoEnum videoLocation);

		public abstract void ShowRewardedAd(System.Action<bool> callback,  AdsVideoEnum videoType);

		public abstract void Pause();
		public abstract void Resume();
		public abstract void Quit();
		public abstract void Update();
		public abstract void IAPdone(string id, float price, bool isARestore, string isoCurrency);


		
		public event System.Action OnAdDisplayed;
		public event System.Action OnAdClosed;
		public event System.Action OnAdWillNotDisplay;
		public event System.Action<MoreGamesStatus> OnMoreGamesStatusChanged;

		/// <summary>
		/// Defaults to 300 seconds; it is protected, so subclasses can read or change it.
		/// </summary>
		protected float timeoutInSec = 300f;


		protected void AdDisplaying()
		{
			if(OnAdDisplayed != null)
				OnAdDisplayed();
		}

		protected void AdClosing()
		{
			if(OnAdClosed != null)
				OnAdClosed();
		}

		protected void AdWillNotDisplay()
		{
			if(OnAdWillNotDisplay != null)
				OnAdWillNotDisplay();
		}

		/// <summary>
		/// Public so outside code can push a status. The subclass hook OnMoreGamesStatusEventFired
		/// runs only after a subscriber has received the status, so with no subscriber the call has
		/// no effect at all.
		/// </summary>
		public void MoreGamesStatusChanged(MoreGamesStatus status)
		{
			if(OnMoreGamesStatusChanged != null)
			{
				OnMoreGamesStatusChanged(status);
				OnMoreGamesStatusEventFired();
			}

		}

		protected abstract void OnMoreGamesStatusEventFired();
		public abstract void ShowMoreGames();
		public abstract void ShowNonIVAd(AdsVideoEnum videoLocation, System.Action<bool> callback);
	}
}
