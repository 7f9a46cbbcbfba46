/*
 * Lets animator behaviours end the intro by forwarding the signal to ApplicationManager.
 */
#region 
using UnityEngine;
using quarefen.talvetia.commons;
#endregion

namespace telvivik.fluffyfall.intro {
    public class IntroController : MonoBehaviour {
        public void TriggerIntroEnd() {
            ApplicationManager.Instance.OnIntroEnd();
        }
    }
}
