/*
 * Drives a fire ambiance made of two particle systems and two audio sources. SetFlammesColor
 * recolours both systems from a score step, plays the one-shot sound and, if the loop is not
 * already running, fades the loop in. StopFlammes, either at once or after a delay, recolours from
 * another step and silences both sources. The isFireSoundPlaying flag is set by the fade-in and
 * cleared by StopFlammes. It is read so the fade is not restarted, and so ResumeFlammes replays
 * the loop after PauseFlammes only while the fire is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace telvivik.fluffyfall.game{
    public class AmbianceFlammesManager : MonoBehaviour{
        #region fields

        [SerializeField]
        private ParticleSystem ps1;

        [SerializeField]
        private ParticleSystem ps2;

        [SerializeField]
        private AudioSource fireLoopSound;

        [SerializeField]
        private AudioSource fireOneShotSound;

        private bool isFireSoundPlaying;

        #endregion

        private void OnEnable(){
            float cameraHeight = Screen.height;
            float cameraWidth = Screen.width;

            // The y scale follows the screen's width-to-height ratio: at 1080 by 1920 with an x
            // scale of 2, y becomes 2 * 1080 / 1920 = 1.125, and z is set to 0.
            transform.localScale = new Vector3(transform.localScale.x ,transform.localScale.x *cameraWidth/cameraHeight,0);  
        }
        
        public void SetFlammesColor(ScoreSteps.ScoreStep data){
            var main1 = ps1.main;

            var ps1Gradient = main1.startColor;

            ps1Gradient.colorMin = data.ps1colorMin;
            ps1Gradient.colorMax = data.ps1colorMax;

            main1.startColor = ps1Gradient;

            var main2 = ps2.main;

            var ps2Gradient = main2.startColor;

            ps2Gradient.color = data.ps2Color;

            main2.startColor = ps2Gradient;

            fireOneShotSound.volume = 1f;
            fireOneShotSound.Play();
            if(!isFireSoundPlaying)
                StartCoroutine(FadeInFlammesCoroutine());
        }

        IEnumerator FadeInFlammesCoroutine(){
            isFireSoundPlaying = true;
            fireLoopSound.Play();
            float time = Time.time;
            while(Time.time - time <0.5){
                // The volume rises at twice the elapsed seconds, so 0.25 s in it is 0.5, and it
                // nears 1 as the half-second ends.
                fireLoopSound.volume = (Time.time - time) * 2;
            yield return new WaitForEndOfFrame();
            }
        }

        public void StopFlammes(float delay, ScoreSteps.ScoreStep data ){
            StartCoroutine(StopFlammesCoroutine(delay, data));
        }

        IEnumerator StopFlammesCoroutine(float delay, ScoreSteps.ScoreStep data){
            yield return new WaitForSeconds(delay);
            StopFlammes(data);
        }

        public void StopFlammes(ScoreSteps.ScoreStep data){
            // This cancels a running fade-in so it cannot raise the loop volume again after the
            // volume is zeroed below.
            StopAllCoroutines();

            var main1 = ps1.main;

            var ps1Gradient = main1.startColor;

            ps1Gradient.colorMin = data.ps1colorMin;
            ps1Gradient.colorMax = data.ps1colorMax;

            main1.startColor = ps1Gradient;

            var main2 = ps2.main;

            var ps2Gradient = main2.startColor;

            ps2Gradient.color = data.ps2Color;

            main2.startColor = ps2Gradient;

            isFireSoundPlaying = false;
            fireLoopSound.Stop();
            fireOneShotSound.volume = 0;
            fireLoopSound.volume = 0;
        }

        public void PauseFlammes(ScoreSteps.ScoreStep data){
            fireLoopSound.Pause();
        }

        public void ResumeFlammes(){
            if(isFireSoundPlaying)
                fireLoopSound.Play();
        }
    }
}
