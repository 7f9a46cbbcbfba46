/*
 * Base asset for challenge gameplay hooks, whose empty virtual callbacks subclasses override to
 * react to start, movement, score and end.
 */
using UnityEngine;
namespace telvivik.fluffyfall.challenges
{
    [System.Serializable]
    public class ChallengeGameplayAddon : ScriptableObject
    {
        public virtual void OnGameStart() {}
        public virtual void OnPositionUpdate(Vector3 deltaPosition, Vector3 fallDelta, Vector3 horizontalDelta){}
        public virtual void OnScoreUpdate(float score){}
        public virtual void OnGameEnded(){}
    }
}
