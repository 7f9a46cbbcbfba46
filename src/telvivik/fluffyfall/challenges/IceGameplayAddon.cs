/*
 * Adds ice to the game's IceManager while a game runs, in proportion to horizontal movement plus a
 * steady per-second rate; the flag set by OnGameStart and cleared by OnGameEnded gates all
 * additions.
 */
using telvivik.fluffyfall.game;
using UnityEngine;

namespace telvivik.fluffyfall.challenges
{
    [CreateAssetMenu(menuName = "Data/Challenge Addons/Ice")]
    public class IceGameplayAddon : ChallengeGameplayAddon
    {
        [SerializeField] private float addIcePerSecond;
        [SerializeField] private float addIceOnMovement = 1f;        
        
        /// <summary>
        /// Stored on the asset itself, so updates before OnGameStart or after OnGameEnded add no
        /// ice.
        /// </summary>
        private bool gameStarted = false;

        public override void OnGameStart()
        {
            base.OnGameStart();
            gameStarted = true;    
        }

        public override void OnPositionUpdate(Vector3 deltaPosition, Vector3 fallDelta, Vector3 horizontalDelta)
        {
            if(gameStarted)
            {
                // Vertical falling adds nothing; e.g. a horizontal move of 0.5 with
                // addIceOnMovement 1, addIcePerSecond 2 and a 0.02 s frame adds 0.5 + 0.04 = 0.54.
                GameManager.Instance.IceManager.AddIce(horizontalDelta.magnitude * addIceOnMovement + addIcePerSecond * Time.deltaTime);
            }
        }

        public override void OnGameEnded()
        {
            base.OnGameEnded();
            gameStarted = false;
        }

    }
}
