/*
 * Consent dialog. Awake wires three link buttons to open web pages in the browser. Show rebinds
 * the accept button so it runs the caller's callback and then destroys the popup. Show also
 * activates the object and tweens the dialog to full scale and the backdrop to 80% opaque black
 * over 0.1 seconds.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class ConsentPopup : MonoBehaviour
    {
        [SerializeField] private Button policyButton;
        [SerializeField] private Button termsOfUseButton;
        [SerializeField] private Button eulaButton;
        [SerializeField] private Button acceptButton;
        
        [SerializeField] private GameObject dialogChild;

        private void Awake()
        {
            policyButton.onClick.AddListener(() =>
            {
                Application.OpenURL("https://www.studio.example/en/pp/");
            });    
            
            termsOfUseButton.onClick.AddListener(() =>
            {
                Application.OpenURL("https://www.studio.example/en/tos/");
            });
            
            eulaButton.onClick.AddListener(() =>
            {
                Application.OpenURL("https://www.studio.example/en/eula/");
            });
        }


        public void Show(Action popupAcceptedCallback)
        {
            // Clearing old listeners keeps repeated Show calls from stacking earlier callbacks.
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(() =>
            {
                popupAcceptedCallback?.Invoke();
                // The popup is destroyed after the callback runs, so each popup can be accepted
                // once.
                Destroy(gameObject);
            });
            
            gameObject.SetActive(true);
            dialogChild.transform.DOScale(1, 0.1f);
            GetComponent<Image>().DOColor(new Color(0, 0, 0, 0.8f), 0.1f);
        }
    }
}
