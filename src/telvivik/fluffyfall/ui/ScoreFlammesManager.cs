/*
 * Shows a score with a flame effect. ShowScoreFlammesDisplay writes the score text, then tints the
 * flame image's material with the step's ps2Color and fires the ShowFlammes animator trigger. Both
 * rely on Start having cached the Animator and child Text beforehand.
 */
using telvivik.fluffyfall.game;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui {
	public class ScoreFlammesManager : MonoBehaviour
	{
		private static string SHOW_FLAMES = "ShowFlammes";

		private Animator flammesAnimator;

		private Text scoreText;

		[SerializeField]
		private RawImage flamesImage;

		void Start()
		{
			flammesAnimator = GetComponent<Animator>();
			scoreText = GetComponentInChildren<Text>();
		}

        public void ShowScoreFlammesDisplay(int score, ScoreSteps.ScoreStep data)
        {
			scoreText.text = score.ToString();

			ShowFlames(data);
        }

		public void ShowFlames(ScoreSteps.ScoreStep data)
		{
			flamesImage.material.SetColor("_TintColor", data.ps2Color);
			flammesAnimator.SetTrigger(SHOW_FLAMES);
		}
	}
}
