using telvivik.fluffyfall.game;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.effects
{
    /// <summary>
    /// Full-screen tint matching the current fire step. While the game is paused it shows the
    /// neutral step, and Resume brings the current one back.
    /// </summary>
    public class ScreenEffectManager : MonoBehaviour
    {
        [SerializeField]
        private Image screenTint;

        private ScoreSteps.ScoreStep currentStep;

        /// <summary>
        /// A missing step (null) leaves the tint as it is.
        /// </summary>
        public void Set(ScoreSteps.ScoreStep step)
        {
            if (step == null)
                return;
            currentStep = step;
            screenTint.color = step.ps2Color;
        }

        public void Pause(ScoreSteps.ScoreStep neutralStep)
        {
            screenTint.color = neutralStep.ps2Color;
        }

        public void Resume()
        {
            if (currentStep != null)
                screenTint.color = currentStep.ps2Color;
        }
    }
}
