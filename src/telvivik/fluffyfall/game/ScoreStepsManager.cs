/*
 * Moves through the steps in scoreSteps as GameManager reports score changes. Each new step
 * recolors the flames, sets the screen effect and shows the score display. Game init and loss
 * return to the first step, and pause and resume are forwarded to the flame and screen effect
 * managers. A challenge fixes the look on the step named Purple and stops advancing until the next
 * reset.
 */
using System;
using UnityEngine;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.game
{   
    
    /// <summary>
    /// Fluffy's fire
    /// </summary>
    public class ScoreStepsManager : MonoBehaviour
    {
        private static ScoreStepsManager instance;
        private int currentStepIndex;
        
        [SerializeField]
        private ScoreSteps scoreSteps;
        [SerializeField]
        private AmbianceFlammesManager fireManager;

        private bool enabledForThisGame;
        

        public static ScoreStepsManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<ScoreStepsManager>();
                    if (!instance)
                        Kilogger.Warn("There is no ScoreStepsManager but one script is trying to access it");
                }

                return instance;
            }
        }
        
        /// <summary>
        /// A second instance removes only this component and leaves its GameObject in place.
        /// </summary>
        private void Awake()
        {
            if (instance != null) {
                if(instance != this) {
                    Destroy(this);
                }
            }
            else {
                instance = this;
            }
        }

        private void Start()
        {
            GameManager.Instance.OnScoreChanged += OnScoreChanged;
            GameManager.Instance.OnGameInit += ResetScore;
            GameManager.Instance.OnGamePaused += PauseScoreUpdate;
            GameManager.Instance.OnGameResumed += ResumeScoreUpdate;
            GameManager.Instance.OnGameLostEvent += EndScoreUpdate;
        }

        public void ResetScore()
        {
            enabledForThisGame = true;
            currentStepIndex = 0;
            fireManager.StopFlammes(scoreSteps.steps[0]);
            UIManager.Instance.GameUI.ScreenEffectManager.Set(scoreSteps.steps[0]);
        }

        public void SetChallengeStep()
        {
            enabledForThisGame = false;
            // The step is looked up by name, so the list needs an entry named exactly Purple.
            ScoreSteps.ScoreStep purpleStep = scoreSteps.steps.Find(s => s.name == "Purple");
            UIManager.Instance.GameUI.ScreenEffectManager.Set(purpleStep);
            fireManager.SetFlammesColor(purpleStep);
        }

        private void OnScoreChanged(float newScore)
        {
            if (!enabledForThisGame)
                return;

            // currentStepIndex names the step whose threshold must be reached next. With
            // thresholds 100, 300 and 600 and index 0, a score of 120 moves to index 1 and calls
            // UpdateStep(100, steps[1]). Only one step is passed per call, even when the score
            // jumps several thresholds.
            ScoreSteps.ScoreStep currentStep = scoreSteps.steps[currentStepIndex];
            if (newScore >= currentStep.step) {
                currentStepIndex += 1;
                if (currentStepIndex < scoreSteps.steps.Count)
                {
                    MissionsAndAchievementsManager.Instance.OnFireLevel();
                    UpdateStep(currentStep.step, scoreSteps.steps[currentStepIndex]);
                } else {
                    // Past the last entry the index is pulled back, so it stays on the final step
                    // with no further calls.
                    currentStepIndex -= 1;
                }
            }
        }

        private void Update()
        {
            // Any step above the first counts as time on fire, reported every frame until the
            // index returns to 0.
            if (currentStepIndex > 0)
                MissionsAndAchievementsManager.Instance.OnTimeSpentOnFire(Time.deltaTime);
        }
        
        private void UpdateStep(int oldStepScore, ScoreSteps.ScoreStep stepData) {
            fireManager.SetFlammesColor(stepData);
            UIManager.Instance.GameUI.ScreenEffectManager.Set(stepData);
            UIManager.Instance.GameUI.FireManager.ShowScoreFlammesDisplay(oldStepScore, stepData);
        }

        public void PauseScoreUpdate()
        {
            fireManager.PauseFlammes(scoreSteps.steps[0]);
            UIManager.Instance.GameUI.ScreenEffectManager.Pause(scoreSteps.steps[0]);
        }
        
        public void ResumeScoreUpdate()
        {
            fireManager.ResumeFlammes();
            UIManager.Instance.GameUI.ScreenEffectManager.Resume();
        }

        public void EndScoreUpdate()
        {
            // Unlike ResetScore, this leaves enabledForThisGame unchanged.
            currentStepIndex = 0;
            fireManager.StopFlammes(1, scoreSteps.steps[0]);
            UIManager.Instance.GameUI.ScreenEffectManager.Set(scoreSteps.steps[0]);
        }
    }
}
