/*
 * When the animator enters this state, it finds the scene's GatchaMenuManager and calls its
 * GlassFull.
 */
using UnityEngine;

namespace telvivik.fluffyfall.gatcha
{
	public class GatchaBeforeState : StateMachineBehaviour {

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			GatchaMenuManager menuManager = FindObjectOfType<GatchaMenuManager> ();

			menuManager.GlassFull ();
		}
	}
}
