/*
 * When the animator leaves the state carrying this behaviour, it finds the scene's IntroController
 * and signals that the intro has ended.
 */
using quarefen.talvetia.commons;
using UnityEngine;

namespace telvivik.fluffyfall.intro {
    public class EndIntroBehavior : StateMachineBehaviour {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            IntroController controller = FindObjectOfType<IntroController>();
            controller.TriggerIntroEnd();
        }
    }
}
