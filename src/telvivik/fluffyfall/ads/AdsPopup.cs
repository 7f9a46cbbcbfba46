/*
 * Shows a popup offering the no-ads purchase and reports the outcome through one callback.
 * SetupAndShow stores the callback, shows the store price, wires both buttons and scales the panel
 * in. The buy path checks connectivity and store readiness, shows a loading overlay and then
 * starts the purchase. Each exit goes through Close, which passes true only after a successful
 * purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using telvivik.fluffyfall.iap;
using System;
using quarefen.tools.networking;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.ads
{
    public class AdsPopup : MonoBehaviour
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private Button buyButton;
        [SerializeField] private Text priceText;

        [SerializeField] private Transform contentPopup;

        private Action<bool> callback;

        public void SetupAndShow(Action<bool> callback)
        {
            this.callback = callback;
            priceText.text = IAPManager.Instance.GetProductPrice(NonFluffyIAPType.NO_ADS);

            closeButton.onClick.AddListener(() => Close(false));

            // If a check fails before the purchase, a message is shown whose OK button closes the
            // popup as not purchased.
            buyButton.onClick.AddListener(() =>
            {
                if (!InternetConnectivityChecker.Instance.IsConnectedToInternet)
                {
                    UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], () => { Close(false); });
                    return;
                }

                if (!IAPManager.Instance.IsInitialized())
                {
                    UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["SHOP ERROR"], DataManager.Instance.Translation["OK"], () => { Close(false); });
                    return;
                }

                this.StartCoroutine(BuyNoAdsCoroutine());
            });

            contentPopup.DOScale(1f, 0.225f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Shrinks the panel, then destroys the popup and calls the callback. Destroy takes effect
        /// at the end of the frame, so the callback still runs.
        /// </summary>
        void Close(bool wasPurchased)
        {
            contentPopup.DOScale(0f, 0.05f).OnComplete(() =>
                {
                    Destroy(gameObject);
                    if (callback != null) callback(wasPurchased);
                });
        }  

        IEnumerator BuyNoAdsCoroutine()
        {
            UIManager.Instance.Popup.DisplayLoading(DataManager.Instance.Translation.GetTranslation("IAP PROCESSING"));

            yield return new WaitForSeconds(0.2f);
            IAPManager.Instance.BuyNonFluffyIAP(NonFluffyIAPType.NO_ADS, IAPNoAdsCallback);
        }

        /// <summary>
        /// A null product counts as a failure even when success is true.
        /// </summary>
        void IAPNoAdsCallback(bool success, NonFluffyIAP nfiap)
        {
            UIManager.Instance.Popup.HideLoading();
            if (!success || nfiap == null)
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["IAP CANCELED"], DataManager.Instance.Translation["OK"], () => { Close(false); });
                return;
            }
            Close(true); 
        }


    }
}
