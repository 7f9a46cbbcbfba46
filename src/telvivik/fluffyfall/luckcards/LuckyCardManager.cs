/*
 * Runs a pick-one-of-four card screen. LaunchScreen stores a callback, then Init hides the glow,
 * deals the four remotely configured rewards onto the cards in random order and starts a looping
 * pulse animation. Clicking a card stops every coroutine, disables all buttons, flips the chosen
 * card in the win colors with a flashing glow, then flips the other three in the lose colors.
 * About 2.2 seconds after the click, the chosen reward is passed to the callback.
 */
using DG.Tweening;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.remote;
using quarefen.core.remote;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.luckcards
{
    public class LuckyCardManager : MonoBehaviour
    {
        #region Variables

        [SerializeField] Button[] cards;
        [SerializeField] Text[] cardsText;

        /// <summary>
        /// Index 0 is the card fill and index 1 the shadow and outline color, so each array needs
        /// at least two entries.
        /// </summary>
        [SerializeField] Color[] WinColors;
        [SerializeField] Color[] LooseColors;

        [SerializeField] AudioSource CardFlip;
        [SerializeField] AudioSource SlotMachineWin;

        [SerializeField] RectTransform Glow;

        Image GlowImage;

        float rotation;

        /// <summary>
        /// May be null, in which case the flip sequence simply ends without reporting.
        /// </summary>
        Action<SpinReward> OnCardSelected;

        #endregion

        #region Base

        public void LaunchScreen(Action<SpinReward> callback)
        {
            // Stored before Init so that no card can be clicked before the callback exists.
            OnCardSelected = callback;
            Init();
        }

        void Init()
        {
            GlowImage = Glow.GetComponent<Image>();
            // Yellow at zero alpha keeps the glow invisible until GlowEffect flashes it.
            GlowImage.color = new Color(1, 1, 0, 0);
            Randomize();
            StartCoroutine(AnimCards());
        }

        #endregion

        #region  Card Manipulaton

        void Randomize()
        {
            var tempList = new List<SpinReward>();
            var data = RemoteModels.GetRemoteModel<LuckyCardsRemoteData>();
            tempList.Add((SpinReward)data.Card1Reward);
            tempList.Add((SpinReward)data.Card2Reward);
            tempList.Add((SpinReward)data.Card3Reward);
            tempList.Add((SpinReward)data.Card4Reward);

            // Fills the cards from index 3 down to 0, each time drawing from the rewards still
            // left. With i = 4, Range(0, 4) returns 0 to 3 because the integer maximum is
            // exclusive, card 3 gets that reward, and the list shrinks to three.
            for (int i = 4; i > 0; i--)
            {
                var cardIndex = UnityEngine.Random.Range(0, i);
                InitCard(i - 1, tempList[cardIndex]);
                tempList.RemoveAt(cardIndex);
            }
        }

        void InitCard(int cardIndex, SpinReward reward)
        {
            // Shows the reward's integer value followed by " G".
            cardsText[cardIndex].text = ((int)reward).ToString() + " G";
            // cardIndex and reward are parameters, so each listener keeps its own card's values.
            cards[cardIndex].onClick.AddListener(() => { FlipCards(cardIndex, reward); });
        }

        IEnumerator AnimCards()
        {
            var cardIndex = 0;
            while (true)
            {
                // A new pulse starts every 0.5 s on the next card in turn. Each pulse takes about
                // 0.325 s, so pulses on the same card never overlap.
                StartCoroutine(AnimCardCoroutine(cards[cardIndex]));
                yield return new WaitForSeconds(0.5f);
                cardIndex = (cardIndex + 1) % cards.Length;
            }
        }

        IEnumerator AnimCardCoroutine(Button card)
        {
            // The X and Y scale tweens are staggered by 0.075 s to produce a wobble rather than a
            // uniform grow.
            card.transform.DOScaleX(1.075f, 0.15f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.075f);

            card.transform.DOScaleY(1.075f, 0.075f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.075f);

            card.transform.DOScaleX(1.0f, 0.15f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.075f);

            card.transform.DOScaleY(1.0f, 0.075f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.1f);
        }
        #endregion

        #region Card Flip

        IEnumerator FlipCard(int cardIndex, bool selectedCard)
        {
            cards[cardIndex].transform.DORotate(Vector3.up * 180, 0.5f).SetEase(Ease.InOutSine);
            cards[cardIndex].transform.DOScale(1.075f, 0.25f).SetEase(Ease.InOutSine);

            yield return new WaitForSeconds(0.25f);
            // Only the selected card keeps the enlarged 1.075 scale.
            if (!selectedCard)
                cards[cardIndex].transform.DOScale(1.0f, 0.25f).SetEase(Ease.InOutSine);

            // The 180-degree Y rotation mirrors the card, so the shown face is flipped back on X
            // and the shadow offset is mirrored to match.
            cards[cardIndex].transform.GetChild(1).transform.localScale = new Vector3(-1, 1, 1);
            cards[cardIndex].GetComponent<Shadow>().effectDistance = new Vector2(-12, -12);
            cards[cardIndex].transform.GetChild(0).gameObject.SetActive(false);
            cards[cardIndex].transform.GetChild(1).gameObject.SetActive(true);

            var color = !selectedCard ? LooseColors[0] : WinColors[0];
            var shadowColor = !selectedCard ? LooseColors[1] : WinColors[1];
            cards[cardIndex].GetComponent<Image>().color = color;
            cards[cardIndex].GetComponent<Shadow>().effectColor = shadowColor;
            cards[cardIndex].transform.GetChild(1).transform.GetChild(0).GetComponent<Shadow>().effectColor = shadowColor;
            cards[cardIndex].transform.GetChild(1).transform.GetChild(0).GetComponent<Outline>().effectColor = shadowColor;
        }

        #endregion

        void FlipCards(int selectedCard, SpinReward reward)
        {
            // Halts AnimCards and any running pulse so they don't fight the flip tweens. DOTween
            // tweens already started keep running.
            StopAllCoroutines();
            // Disabling each Button blocks a second selection.
            foreach (var card in cards) card.enabled = false;
            StartCoroutine(FlipCardsCoroutine(selectedCard, reward));
        }

        IEnumerator FlipCardsCoroutine(int selectedCardIndex, SpinReward reward)
        {
            StartCoroutine(FlipCard(selectedCardIndex, true));
            StartCoroutine(GlowEffect(selectedCardIndex));
            CardFlip.Play();

            yield return new WaitForSeconds(0.5f);

            CardFlip.Play();
            // The modulo assumes exactly four cards. A selected index of 2 flips cards 3, 0 and 1.
            StartCoroutine(FlipCard((selectedCardIndex + 1) % 4, false));
            StartCoroutine(FlipCard((selectedCardIndex + 2) % 4, false));
            StartCoroutine(FlipCard((selectedCardIndex + 3) % 4, false));

            // 0.5 s plus 1.7 s gives time for the glow (0.15 s delay plus five 0.1 s steps) and
            // all flips to finish before the callback runs.
            yield return new WaitForSeconds(1.7f);

            if (OnCardSelected != null)
                OnCardSelected(reward);
        }

        IEnumerator GlowEffect(int selectedCardIndex)
        {
            Glow.transform.position = cards[selectedCardIndex].transform.position;

            yield return new WaitForSeconds(.15f);

            SlotMachineWin.Play();
            GlowImage.DOColor(new Color(1, 1, .5f, 1), 0.1f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.1f);
            GlowImage.DOColor(new Color(1, 1, .5f, 0), 0.1f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.1f);
            GlowImage.DOColor(new Color(1, 1, .5f, 1), 0.1f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.1f);
            GlowImage.DOColor(new Color(1, 1, .5f, 0), 0.1f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.1f);
            GlowImage.DOColor(new Color(1, 1, .5f, 1), 0.1f).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(0.1f);
            GlowImage.DOColor(new Color(1, 1, .5f, 0), 0.1f).SetEase(Ease.InOutSine);
        }
    }
}
