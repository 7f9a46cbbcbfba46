using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.ui {

    /// <summary>
    /// Main Popup class handling display and callback with choice callback or close callback
    /// </summary>
    public class Popup : MonoBehaviour
    {
		[SerializeField]
		private Text dialogMessageText;

		[SerializeField]
		private Text dialogOkText;

		[SerializeField]
		private Text dialogCancelText;

		[SerializeField]
		private Button dialogOk;

		[SerializeField] 
		private Image imageDialogOk;

		[SerializeField]
		private Button dialogCancel;

		[SerializeField]
		private Image imageDialogCancel;

		[SerializeField]
		private GameObject dialogChild;

		[SerializeField]
		private Button dialogClose;

		[SerializeField]
		private GameObject dialogHeader;

		// Main functions

        /// <summary>
        /// Display and register a popup with choice callback and close callback
        /// </summary>
        /// <param name="message">Popup content</param>
        /// <param name="choice1">Left color choice</param>
        /// <param name="choice2">Right color choice</param>
        /// <param name="choiceCallback">Callback choice function (either left or right callbacked)</param>
        /// <param name="closeCallback">Callback close function</param>
        /// <param name="choice1Color">Left color choice</param>
        /// <param name="choice2Color">Right color choice</param>
		public void DisplayClosableDialog(string message, string choice1, string choice2, System.Action<bool> choiceCallback, System.Action closeCallback, Color choice1Color, Color choice2Color)
		{
			// Set color
			dialogCancel.image.color = choice2Color * .7f;
			imageDialogCancel.color = choice2Color;
			dialogOk.image.color = choice1Color * .7f;
			imageDialogOk.color = choice1Color;

			// Display
			DisplayClosableDialog(message, choice1, choice2, choiceCallback, closeCallback);
		}

        /// <summary>
        /// Display and register a popup with choice callback and close callback
        /// </summary>
        /// <param name="message">Popup content</param>
        /// <param name="choice1">Left color choice</param>
        /// <param name="choice2">Right color choice</param>
        /// <param name="choiceCallback">Callback choice function (either left or right callbacked)</param>
        /// <param name="closeCallback">Callback close function</param>
		public void DisplayClosableDialog(string message, string choice1, string choice2, System.Action<bool> choiceCallback, System.Action closeCallback)
		{
			dialogHeader.SetActive(true);

			dialogMessageText.text = message;

			dialogOkText.text = choice1;

			dialogCancel.gameObject.SetActive(true);
			dialogCancelText.text = choice2;

			// Listeners are cleared first, because prefab or earlier wiring would otherwise fire
			// together with these callbacks.
			dialogOk.onClick.RemoveAllListeners();
			dialogOk.onClick.AddListener(() =>
			{
				HideDialog (() => choiceCallback(true));
			});

			dialogCancel.onClick.RemoveAllListeners();
			dialogCancel.onClick.AddListener(() =>
			{
				HideDialog(() => choiceCallback(false));
			});

			dialogClose.onClick.RemoveAllListeners();
			dialogClose.onClick.AddListener(() =>
			{
				HideDialog(closeCallback);
			});

			ShowDialog();
		}

		public void DisplayPopup(string message, string ok, System.Action callback)
		{
			dialogMessageText.text = message;

			dialogOkText.text = ok;

			// The cancel button is hidden, so Escape falls through to the close or ok button; see
			// GetBackButtonCoroutine.
			dialogCancel.gameObject.SetActive(false);

			dialogOk.onClick.RemoveAllListeners();
			dialogOk.onClick.AddListener(() =>
			{
				HideDialog (callback);
			});

			ShowDialog();
		}

		public void DisplayDialog(string message, string ok, string cancel, System.Action<bool> callback)
		{
			dialogMessageText.text = message;

			dialogOkText.text = ok;

			dialogCancel.gameObject.SetActive(true);
			dialogCancelText.text = cancel;

			dialogOk.onClick.RemoveAllListeners();
			dialogOk.onClick.AddListener(() =>
			{
				HideDialog (() => callback(true));
			});

			dialogCancel.onClick.RemoveAllListeners();
			dialogCancel.onClick.AddListener(() =>
			{
				HideDialog(() => callback(false));
			});

			ShowDialog();
		}

		private void ShowDialog()
		{
			// The dialog scales up over 0.1 s while the backdrop fades to 80% black.
			dialogChild.transform.DOScale(1, 0.1f);
			GetComponent<Image>().DOColor(new Color(0, 0, 0, .8f), 0.1f);
			StartCoroutine(GetBackButtonCoroutine());
		}

		/// <summary>
		/// Stopping coroutines ends the Escape polling, so a second Escape during the fade-out
		/// cannot fire another callback.
		/// </summary>
		private void HideDialog(System.Action callback)
		{
			StopAllCoroutines();
			GetComponent<Image>().DOColor(new Color(0, 0, 0, 0), 0.1f);
			dialogChild.transform.DOScale(0, 0.1f).OnComplete (() =>
			{
				// The popup destroys itself before running the callback, so each Popup instance is
				// single-use.
				Destroy (gameObject);
				if (callback != null)
					callback ();
			});
		}

		/// <summary>
		/// This polls every frame until HideDialog stops it. Escape prefers close, then cancel,
		/// then ok, whichever is active.
		/// </summary>
		IEnumerator	GetBackButtonCoroutine()
		{
			while (true)
			{
				yield return null;

				if(Input.GetKeyUp(KeyCode.Escape))
				{
					if (dialogClose && dialogClose.gameObject.activeInHierarchy)
					{
						dialogClose.onClick.Invoke();
					}
					else if (dialogCancel && dialogCancel.gameObject.activeInHierarchy)
					{
						dialogCancel.onClick.Invoke();
					}
					else if (dialogOk && dialogOk.gameObject.activeInHierarchy)
					{
						dialogOk.onClick.Invoke();
					}
				}
			}
		}
    }
}
