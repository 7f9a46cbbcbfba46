/*
 * Shows the current mission as a banner before a run and keeps a small in-game counter in step
 * with mission events. Start caches the Animator and subscribes to the missions manager's
 * progress, reset and complete events, and OnDestroy unsubscribes them while that manager still
 * exists. Show and Hide drive the banner through the ShowBanner bool, and both hide the in-game
 * counter, which the next progress event turns back on.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.missions;

namespace telvivik.fluffyfall.ui
{
	public class MissionStartGameUI : MonoBehaviour
	{
        private static string SHOW_BANNER = "ShowBanner";

        [SerializeField]
        private Text missionText;
        [SerializeField]
        private Text progressText;
        [SerializeField]
        private Text objectiveText;

        [SerializeField]
        private GameObject ingameProgressGO;
        [SerializeField]
        private Text ingameProgressText;
        [SerializeField]
        private Text ingameObjectiveText;

        [SerializeField]
        private Image progressImage;

        private Animator screenAnimator;

        [SerializeField]
        private BestScorePanelManager missionCompletePanel;

        public void Start()
        {
            screenAnimator = GetComponent<Animator>();


            MissionsAndAchievementsManager.Instance.OnMissionProgress += InGameMissionProgress;
            MissionsAndAchievementsManager.Instance.OnResetMissionProgress += InGameResetMissionProgress;
            MissionsAndAchievementsManager.Instance.OnMissionComplete += InGameMissionComplete;
        }

        private void InGameResetMissionProgress()
        {
            // Flashes the counter red, then fades it back to its previous color over 0.5 s. A fade
            // still running is completed first, so its color is the one kept.
            DOTween.Kill(ingameProgressText, true);
            var oldColor = ingameProgressText.color;
            ingameProgressText.color = Color.red;
            ingameProgressText.text = "0";
            ingameProgressText.DOColor(oldColor, 0.5f);
        }

        public void OnDestroy()
        {
            if(MissionsAndAchievementsManager.Instance != null)
            {
                MissionsAndAchievementsManager.Instance.OnMissionProgress -= InGameMissionProgress;
                MissionsAndAchievementsManager.Instance.OnResetMissionProgress -= InGameResetMissionProgress;
                MissionsAndAchievementsManager.Instance.OnMissionComplete -= InGameMissionComplete;
            }
        }

        private void InGameMissionComplete()
        {
            // Completion is shown through the best-score panel's banner, not through this
            // component.
            missionCompletePanel.TriggerBanner();
        }

        public void Show()
        {
            // Stops this component's coroutines and lowers the banner flag before deciding whether
            // to raise it again.
            StopAllCoroutines();
            screenAnimator.SetBool(SHOW_BANNER, false);
            ingameProgressGO.SetActive(false);

            // With no active mission the banner stays down and its texts keep their old values.
            if (MissionsAndAchievementsManager.Instance.IsMissionActive)
            {
                missionText.text = DataManager.Instance.Translation.GetTranslation(MissionsAndAchievementsManager.Instance.CurrentMission.text, MissionsAndAchievementsManager.Instance.Objective.ToString());
                // Fill is progress divided by objective; the texts cast to int and so show whole
                // numbers only.
                progressImage.fillAmount = MissionsAndAchievementsManager.Instance.Progession / MissionsAndAchievementsManager.Instance.Objective;
                progressText.text = ((int)MissionsAndAchievementsManager.Instance.Progession).ToString();
                objectiveText.text = "/" + (int)MissionsAndAchievementsManager.Instance.Objective;

                screenAnimator.SetBool(SHOW_BANNER, true);
            }
        }

        public void Hide(float delay)
        {
			ingameProgressGO.SetActive(false);

			// The counter hides at once in both cases; only lowering the banner can wait for
			// delay.
			if (delay <= 0 )
            {
                screenAnimator.SetBool(SHOW_BANNER, false);
                return;
            }

            this.DelayInvoke(() =>
            {
                screenAnimator.SetBool(SHOW_BANNER, false);
            }, delay);
        }

        private void InGameMissionProgress(float progress)
        {
            // Each progress event shows the counter and writes progress and objective truncated to
            // whole numbers, so 2.7 shows as 2. It then pops the counter to 1.3 scale and tweens
            // it back to 1 over 0.7 s.
            ingameProgressGO.SetActive(true);
            ingameProgressText.text = ((int)progress).ToString();
			ingameObjectiveText.text  = "/" +(int)MissionsAndAchievementsManager.Instance.Objective;
			ingameProgressGO.transform.localScale = Vector3.one * 1.3f;
			ingameProgressGO.transform.DOScale(1, 0.7f);
		}
	}
}
