namespace quarefen.tools
{
    /// <summary>
    /// Measures the real time since it was started or last reset, on the engine's real-time clock.
    /// </summary>
    public class Chronometer
    {
        private float? startedAt;

        /// <summary>
        /// Elapsed seconds.
        /// </summary>
        public float Time => startedAt.HasValue ? UnityEngine.Time.realtimeSinceStartup - startedAt.Value : 0f;

        public void Start()
        {
            if (!startedAt.HasValue) startedAt = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Starts again from 0, and keeps running.
        /// </summary>
        public void Reset()
        {
            startedAt = UnityEngine.Time.realtimeSinceStartup;
        }
    }
}
