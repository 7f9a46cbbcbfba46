using System;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// Large end-screen button: a main text, a sub text, an optional progress bar and a "new"
    /// badge. Each SetData replaces what the previous one set, the click included.
    /// </summary>
    public class BigButton : MonoBehaviour
    {
        /// <summary>
        /// A struct, so the screen translates a copy and the serialized translation keys stay
        /// untouched for the next show.
        /// </summary>
        [Serializable]
        public struct BigButtonData
        {
            public string mainText;
            public string subText;
        }

        [SerializeField]
        private Button button;
        [SerializeField]
        private Text mainText;
        [SerializeField]
        private Text subText;
        [SerializeField]
        private Image progressBar;
        [SerializeField]
        private GameObject newBadge;

        /// <summary>
        /// The progress bar shows only with an objective; for example 3 of 10 fills it to 0.3.
        /// </summary>
        public void SetData(BigButtonData data, Action onClick = null, float progress = 0, float objective = 0, bool isNew = false)
        {
            mainText.text = data.mainText;
            subText.text = data.subText;

            progressBar.gameObject.SetActive(objective > 0);
            if (objective > 0)
            {
                progressBar.fillAmount = progress / objective;
            }
            newBadge.SetActive(isNew);

            button.onClick.RemoveAllListeners();
            if (onClick != null)
            {
                button.onClick.AddListener(() => onClick());
            }
        }

        public void UpdateSubText(string text)
        {
            subText.text = text;
        }
    }
}
