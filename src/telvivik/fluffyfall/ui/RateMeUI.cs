/*
 * Shows a prompt asking the player to rate the game in the store. Show opens it only when all of
 * these hold: the device is online, the remote flag is on, the player has not rated, and a games
 * counter read from PlayerPrefs has reached the remote threshold. Opening resets that counter to
 * zero. The store button closes the prompt, records the player as rated and opens the platform's
 * store page. Cancel or Escape only close it. Test mode opens it at Start and skips every check.
 */
using DG.Tweening;
using quarefen.core;
using quarefen.core.remote;
using quarefen.tools.networking;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class RateMeUI : MonoBehaviour
    {
        public const string ANDROID_APP_ID = "YOUR_ANDROID_APP_ID";
        public const string IOS_APP_ID = "YOUR_IOS_APP_ID";

        private const string GAME_PLAYED_SINCE_LAST_PROMPT = "GAME_PLAYED_SINCE_LAST_PROMPT";
        private const string ALREADY_RATED = "ALREADY_RATED";
        /// <summary>
        /// True only while the dialog is open. It gates Escape in Update so Escape cancels only a
        /// shown prompt.
        /// </summary>
        private bool isDisplayed;

        [Header("Testing")]
        [SerializeField]
        private bool testMode;

        [Header("Settings")] [SerializeField] private Button storeButton;

        [SerializeField] private Button cancelButton;

        [SerializeField] private GameObject dialogChild;

        [SerializeField] private Animator logoAnimator;

        private void Awake()
        {
            isDisplayed = false;
            GetComponent<Image>().color = new Color(0, 0, 0, 0);
            dialogChild.transform.localScale = new Vector3(0, 0, 0);
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void Start()
        {
            storeButton.onClick.AddListener(() => { RateStoreAction(); });

            cancelButton.onClick.AddListener(() => { CancelAction(); });

            if (testMode)
                Show();
        }

        private void Update()
        {
            if (isDisplayed && Input.GetKeyUp(KeyCode.Escape)) CancelAction();
        }

        public void Show()
        {
            if (!testMode)
            {
                // The logo trigger fires before any check, so the animation plays even when the
                // prompt stays closed.
                logoAnimator.SetTrigger("Show");
                var rateMeRemoteData = RemoteModels.GetRemoteModel<RateMeRemoteData>();
                if (!InternetConnectivityChecker.Instance.IsConnectedToInternet || !rateMeRemoteData.RateMeActivated)
                    return;

                // Only a stored 1 counts as rated. Any other value, including the default 0, lets
                // the checks go on.
                var alreadyRated = PlayerPrefs.GetInt(ALREADY_RATED, 0);
                if (alreadyRated == 1)
                    return;

                var gamesSinceLastPrompt = 0;
                // A missing key counts as 0 games. With a threshold of 10, a counter of 9 shows
                // nothing, while 10 opens the prompt and resets the counter to 0.
                if (PlayerPrefs.HasKey(GAME_PLAYED_SINCE_LAST_PROMPT))
                    gamesSinceLastPrompt = PlayerPrefs.GetInt(GAME_PLAYED_SINCE_LAST_PROMPT);

                bool displayPrompt = false;
                if (gamesSinceLastPrompt >= rateMeRemoteData.GamesBetweenTwoRateMe) displayPrompt = true;

                if (displayPrompt)
                {
                    isDisplayed = true;
                    dialogChild.transform.DOScale(1, .1f);
                    GetComponent<Image>().DOColor(new Color(0, 0, 0, .8f), .1f);

                    GetComponent<CanvasGroup>().interactable = true;
                    GetComponent<CanvasGroup>().blocksRaycasts = true;

                    // The counter is reset only when the prompt opens. PlayerPrefs.Save writes it
                    // to storage at once.
                    PlayerPrefs.SetInt(GAME_PLAYED_SINCE_LAST_PROMPT, 0);
                    PlayerPrefs.Save();
                }
            }
            else
            {
                // In test mode the prompt opens unconditionally, without reading remote data,
                // connectivity or the counter.
                isDisplayed = true;
                dialogChild.transform.DOScale(1, 0.1f);
                GetComponent<Image>().DOColor(new Color(0, 0, 0, .8f), 0.1f);

                GetComponent<CanvasGroup>().interactable = true;
                GetComponent<CanvasGroup>().blocksRaycasts = true;
            }
        }

        private void RateStoreAction()
        {
            // Closes first, then marks the player as rated before opening the store link.
            CancelAction();

            PlayerPrefs.SetInt(ALREADY_RATED, 1);
            PlayerPrefs.Save();
            // On platforms other than Android and iPhone nothing opens, but the player is still
            // recorded as rated.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    Application.OpenURL("market://details?id=" + ANDROID_APP_ID);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    Application.OpenURL(string.Format("itms-apps://itunes.apple.com/app/id{0}", IOS_APP_ID));
                    break;
            }
        }

        /// <summary>
        /// Only hides the dialog and disables its input. The rated flag is not set, so the prompt
        /// can open again once the counter reaches the threshold again.
        /// </summary>
        private void CancelAction()
        {
            isDisplayed = false;
            GetComponent<Image>().DOColor(new Color(0, 0, 0, 0), .1f);
            dialogChild.transform.DOScale(0, .1f);
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
    }
}
