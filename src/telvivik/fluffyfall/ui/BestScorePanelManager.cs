using telvivik.fluffyfall.ui;
using UnityEngine;

namespace telvivik.fluffyfall.ui
{
	public class BestScorePanelManager : MonoBehaviour {

		[SerializeField]
		private Animator bestScoreAnimator;
		static private int SHOW_BEST = Animator.StringToHash("ShowHighScore");

		//trick pour éviter un effet visuel innatendu due à l'initialisation du sprite visible override true
		private void Awake()
		{
			// Activated in Awake to avoid an unexpected visual glitch from the sprite's initial
			// visibility.
			gameObject.SetActive(true);	
		}


        // Use this for initialization
        void Start () {
			// Replaces the serialized Animator with the one on this GameObject.
			bestScoreAnimator = GetComponent <Animator>();
		
		}
            
		public void TriggerBanner(){
            bestScoreAnimator.SetTrigger(SHOW_BEST);
        }
	}
}
