/*
 * Shows a dimmed, scaled-in dialog with translated text, either announcing a rainbow day or saying
 * one comes soon. DisplayRainbowPopup uses a save-data flag that is set and saved when the popup
 * shows. The flag is cleared by the first check made on a non-rainbow day, so the popup appears
 * once per run of rainbow days. Opening and closing always change the backdrop colour, the
 * CanvasGroup input flags and the dialog scale together. Escape presses OK. Test mode shows the
 * popup at Start and forces the day check to pass.
 */
using DG.Tweening;
using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.rainbowday;
using telvivik.fluffyfall.services.save;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class RainbowPopupManager : MonoBehaviour
    {
        [SerializeField] private bool testModeActivated;
        [SerializeField] private GameObject testObject;
        [SerializeField] private Text rainbowMessage;
        [SerializeField] private Text rainbowConfirm;
        [SerializeField] private GameObject dialogChild;
        [SerializeField] private Button dialogOk;

        /// <summary>
        /// Starts hidden: transparent backdrop, no input or raycast blocking, and zero scale. It
        /// needs an Image and a CanvasGroup on the same object.
        /// </summary>
        private void Awake()
        {
            GetComponent<Image>().color = new Color(0, 0, 0, 0);
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            dialogChild.transform.localScale = new Vector3(0, 0, 0);
        }

        private void Start()
        {
            if (testModeActivated)
            {
                testObject.SetActive(true);
                DisplayRainbowPopup();
            }
            else
            {
                testObject.SetActive(false);
            }
        }

        private bool ShouldDisplayRainbowPopup()
        {
            var saveService = Services.GetService<SaveService>();
            var isRainbowDay = RainbowDayManager.Instance.IsRainbowDay;
            // Test mode forces the rainbow branch. It also returns true below before touching the
            // saved flag, so the flag is neither read nor written in test mode.
            if (testModeActivated) isRainbowDay = true;

            if (!isRainbowDay)
            {
                // Clearing the flag on a non-rainbow day lets the next rainbow day show the popup.
                // The game is saved only when the flag actually changes.
                var rainbowPopupDisplayed = saveService.Save.RateUpDayPopupDisplayed();
                if (rainbowPopupDisplayed)
                {
                    saveService.Save.SetRateUpDayPopupDisplayed(false);
                    saveService.SaveGame(success => { }, true);
                }

                return false;
            }

            if (testModeActivated) return true;

            var alreadyDisplayed = saveService.Save.RateUpDayPopupDisplayed();
            if (alreadyDisplayed) return false;
            // The flag is set before returning true, so later calls on the same day return false.
            saveService.Save.SetRateUpDayPopupDisplayed(true);
            saveService.SaveGame(success => { }, true);
            return true;
        }

        public void DisplayRainbowPopup(bool force = false)
        {
            // Passing force skips the check and leaves the saved flag untouched.
            if (!force && !ShouldDisplayRainbowPopup()) return;

            rainbowMessage.text = DataManager.Instance.Translation["RAINBOW POPUP MESSAGE"];
            rainbowConfirm.text = DataManager.Instance.Translation["RAINBOW POPUP CONFIRM"];
            // Clearing listeners first keeps exactly one HideDialog handler, however many times
            // the dialog is shown.
            dialogOk.onClick.RemoveAllListeners();
            dialogOk.onClick.AddListener(() => { HideDialog(); });

            ShowDialog();
        }

        public void DisplayRainbowPopupSoon()
        {
            rainbowMessage.text = DataManager.Instance.Translation["RAINBOW POPUP SOON MESSAGE"];
            rainbowConfirm.text = DataManager.Instance.Translation["RAINBOW POPUP SOON CONFIRM"];
            dialogOk.onClick.RemoveAllListeners();
            dialogOk.onClick.AddListener(() => { HideDialog(); });

            ShowDialog();
        }

        private void ShowDialog()
        {
            dialogChild.transform.DOScale(1, .1f);
            GetComponent<Image>().DOColor(new Color(0, 0, 0, .8f), .1f);
            GetComponent<CanvasGroup>().interactable = true;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        private void HideDialog()
        {
            GetComponent<Image>().DOColor(new Color(0, 0, 0, 0), .1f);
            dialogChild.transform.DOScale(0, .1f);
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        private void Update()
        {
            // Escape invokes OK even while the dialog is hidden. HideDialog then only tweens to
            // the already-hidden state.
            if (Input.GetKeyUp(KeyCode.Escape)) dialogOk.onClick.Invoke();
        }
    }
}
