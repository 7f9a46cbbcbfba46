using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.effects
{
    /// <summary>
    /// The water curtain between a game and its end screen: SlideIn covers the screen and calls
    /// back, SlideOut uncovers it at the start of a game. A challenge gets its own water colour.
    /// </summary>
    public class WaterEffect : MonoBehaviour
    {
        [SerializeField]
        private Image water;
        [SerializeField]
        [Range(0, 2)]
        private float slideTime = 0.5f;
        [SerializeField]
        private Color classicColor = Color.white;
        [SerializeField]
        private Color challengeColor = Color.white;

        public void SlideIn(Action onCovered, bool isChallenge)
        {
            water.color = isChallenge ? challengeColor : classicColor;
            water.DOKill();
            water.DOFillAmount(1, slideTime).OnComplete(() => onCovered());
        }

        public void SlideOut()
        {
            water.DOKill();
            water.DOFillAmount(0, slideTime);
        }

        public void Show()
        {
            water.DOKill();
            water.fillAmount = 1;
        }

        public void Hide()
        {
            water.DOKill();
            water.fillAmount = 0;
        }
    }
}
