using UnityEngine;
namespace telvivik.fluffyfall.camera {
    /// <summary>
    /// Triggers a camera shake when the fluffy hits or collides with an obstacle
    /// </summary>
    public class CameraShakerManager : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned in the inspector; Start subscribes to it directly.
        /// </summary>
        public game.FluffyGameController fgc;

        private game.CameraFollow cameraFollow;

        // Start is called before the first frame update
        void Start()
        {
            // CameraFollow must sit on the same GameObject.
            cameraFollow = GetComponent<game.CameraFollow>(); 
            fgc.OnHitObstacle += TriggerShaking;
            fgc.OnCollideObstacle += TriggerShaking;
        }

        private void TriggerShaking()
        {
           cameraFollow.ShakeCam();
        }

        /// <summary>
        /// Every collision type shakes the camera, including non-fatal Ice hits.
        /// </summary>
        private void TriggerShaking(game.ObstacleType type)
        {
            cameraFollow.ShakeCam();
        }

    }
}
