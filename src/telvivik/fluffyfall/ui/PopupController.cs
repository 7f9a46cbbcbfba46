/*
 * Spawns popups and a shared loading screen under this object. Each popup call instantiates a
 * fresh copy of the Popup template and shows the dim under-image. It wraps the caller's callbacks
 * so that the under-image is hidden before they run. The Popup copy destroys itself when it
 * closes. The loading screen is a single reused object. It turns off UIManager's back button while
 * shown, and HideLoading turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using telvivik.fluffyfall.ui;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.services.save;
using quarefen.core;
using System;

namespace telvivik.fluffyfall.ui {
    /// <summary>
    /// Class handling popup controller such as normal popup, dialog popup (with choice), loading screen...
    /// </summary>
    public class PopupController : MonoBehaviour
	{
		#region Popups

		[SerializeField]
		private Popup
			popupTemplate;

		#endregion

		[SerializeField]
		private GameObject
			loadingScreen;

		[SerializeField]
		private Text
			loadingMessage;

		[SerializeField]
		private Button
			cancelLoading;

		private Image underImage;

		void Awake()
		{
			// GetComponentInChildren searches this object before its children, so the first Image
			// found there becomes the dim layer under popups; it starts hidden.
			underImage = GetComponentInChildren<Image>();
			underImage.gameObject.SetActive(false);
		}

		#region LoadingScreen

		// Loading screen

		public void DisplayCancelableLoading(string message, System.Action cancelCallback)
		{
			loadingMessage.text = message;
			UIManager.Instance.canBackButton = false;
			loadingScreen.SetActive(true);
			cancelLoading.gameObject.SetActive(true);
			// The cancel button is reused across calls, so old listeners are cleared first;
			// otherwise an earlier cancelCallback would fire as well.
			cancelLoading.onClick.RemoveAllListeners();
			cancelLoading.onClick.AddListener(() =>
			{
				// HideLoading runs before cancelCallback, so the back button is enabled again by
				// the time the caller's code runs.
				HideLoading();
				cancelCallback();
			});
		}

		public void DisplayLoading(string message)
		{
			loadingMessage.text = message;
			UIManager.Instance.canBackButton = false;
			loadingScreen.SetActive(true);
			cancelLoading.gameObject.SetActive(false);
		}

		public void HideLoading()
		{
			UIManager.Instance.canBackButton = true;
			loadingScreen.SetActive(false);
		}

		#endregion

		public void DisplayPopup(string message, string ok, System.Action callback)
		{
			Popup popup = Instantiate(popupTemplate, transform);
			underImage.gameObject.SetActive(true);

			// The wrapper hides the under-image and then invokes callback without a null check, so
			// callers must pass a callback.
			popup.DisplayPopup(message, ok, () =>
			{
				underImage.gameObject.SetActive(false);
				callback();
			});
		}

		public void DisplayDialog(string message, string ok, string cancel, System.Action<bool> callback)
		{
			Popup popup = Instantiate(popupTemplate, transform);
			underImage.gameObject.SetActive(true);

			popup.DisplayDialog(message, ok, cancel, (bool b) =>
			{
				underImage.gameObject.SetActive(false);
				callback(b);
			});
		}

		public void DisplayClosableDialog(string message, string choice1, string choice2, System.Action<bool> choiceCallback, System.Action closeCallback)
		{
			Popup popup = Instantiate(popupTemplate, transform);
			underImage.gameObject.SetActive(true);

			popup.DisplayClosableDialog(message, choice1, choice2, (bool b) =>
			{
				underImage.gameObject.SetActive(false);
				choiceCallback(b);
			}, () =>
			{
				underImage.gameObject.SetActive(false);
				closeCallback();
			});
		}

		public void DisplayClosableDialog(string message, string choice1, string choice2, System.Action<bool> choiceCallback, System.Action closeCallback, Color choice1Color, Color choice2Color)
		{
			Popup popup = Instantiate(popupTemplate, transform);
			underImage.gameObject.SetActive(true);

			popup.DisplayClosableDialog(message, choice1, choice2, (bool b) =>
			{
				underImage.gameObject.SetActive(false);
				choiceCallback(b);
			}, () =>
			{
				underImage.gameObject.SetActive (false);
				closeCallback ();
			}, choice1Color, choice2Color);
		}

	}
}
