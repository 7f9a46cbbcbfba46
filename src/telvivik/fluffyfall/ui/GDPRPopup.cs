/*
 * Accept-only privacy dialog with one policy link. Show binds accept to run the caller's callback
 * and destroy the popup, then fades in the backdrop and scales up the dialog over 0.1 seconds.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class GDPRPopup : MonoBehaviour
    {
        [SerializeField] private Button policyButton;
        [SerializeField] private Button acceptButton;
        [SerializeField] private GameObject dialogChild;

        private void Awake()
        {
            policyButton.onClick.AddListener(() =>
            {
                Application.OpenURL("https://www.studio.example/en/pp/");
            });    
        }
        
        public void Show(Action popupAcceptedCallback)
        {
            // Removing earlier listeners makes only the latest callback fire on accept.
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(() =>
            {
                popupAcceptedCallback?.Invoke();
                Destroy(gameObject);
            });
            
            gameObject.SetActive(true);
            dialogChild.transform.DOScale(1, 0.1f);
            GetComponent<Image>().DOColor(new Color(0, 0, 0, 0.8f), 0.1f);
        }
    }
}
