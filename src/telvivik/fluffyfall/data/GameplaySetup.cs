using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.data
{
    /// <summary>
    /// The rules of one kind of run (pregame, classic, rewind, each challenge): scoring, fall
    /// speed, hazards, tube motion, fluffy size and the tubes to draw from.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Gameplay Setup")]
    public class GameplaySetup : ScriptableObject
    {
        [Header("Score")]
        public float pointsPerMeter;
        /// <summary>
        /// The fall speed at a score.
        /// </summary>
        public AnimationCurve acceleration;

        [Header("Gold")]
        public float goldPopProbability;

        [Header("Hazards, by distance to the fluffy")]
        public float fireOnDistance;
        public float irisStartClosureDistance;
        public float irisEndClosureDistance;

        [Header("Tubes")]
        public bool rotateTubes;
        public float tubesRotationSpeed;
        public List<TubeSetup> tubes = new List<TubeSetup>();

        [Header("Fluffy")]
        public bool changeFluffySize;
        public float fluffyScale = 1f;
    }
}
