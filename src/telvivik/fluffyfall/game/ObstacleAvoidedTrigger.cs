/*
 * Tags an object with an inspector-set obstacle type, exposed read-only.
 */
using UnityEngine;

namespace telvivik.fluffyfall.game
{
    public class ObstacleAvoidedTrigger : MonoBehaviour
    {
        [SerializeField]
        private ObstacleType obstacleType;

        public ObstacleType ObstacleType => obstacleType;
    }
}
