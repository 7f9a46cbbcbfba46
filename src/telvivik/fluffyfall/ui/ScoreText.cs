/*
 * The setters write values straight into the UI texts and keep no copy, except gold, which is
 * stored so callers can read it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// The in-game score, best score and gold texts, with the badges of the equipped skin's gold
    /// perks.
    /// </summary>
    public class ScoreText : MonoBehaviour
    {
        [SerializeField]
        private Text scoreText;
        [SerializeField]
        private Text bestScoreText;
        [SerializeField]
        private Text goldText;
        [SerializeField]
        private GameObject moreGoldBadge;
        [SerializeField]
        private GameObject goldMultiplierBadge;

        /// <summary>
        /// Backing value of Gold; Score and BestScore have only setters and store nothing.
        /// </summary>
        private int gold;

        public int Score
        {
            set { scoreText.text = value.ToString(); }
        }

        public int BestScore
        {
            set { bestScoreText.text = value.ToString(); }
        }

        public int Gold
        {
            get { return gold; }
            set
            {
                gold = value;
                // Shown with a " G" suffix, so 120 reads "120 G".
                goldText.text = gold + " G";
            }
        }

        /// <summary>
        /// Only toggles the badge; it shows no number.
        /// </summary>
        public void DisplayMoreGold(bool display)
        {
            moreGoldBadge.SetActive(display);
        }

        public void DisplayGoldMultipler(bool display)
        {
            goldMultiplierBadge.SetActive(display);
        }

        /// <summary>
        /// For the light background of the first game.
        /// </summary>
        public void BlackTexts()
        {
            SetTextsColor(Color.black);
        }

        /// <summary>
        /// Counterpart of BlackTexts, which puts the three texts back to white.
        /// </summary>
        public void WhiteTexts()
        {
            SetTextsColor(Color.white);
        }

        /// <summary>
        /// The two badges keep their own colours; only the score, best score and gold texts are
        /// recoloured.
        /// </summary>
        private void SetTextsColor(Color color)
        {
            scoreText.color = color;
            bestScoreText.color = color;
            goldText.color = color;
        }
    }
}
