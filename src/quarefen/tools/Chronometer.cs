using System.Diagnostics;

namespace quarefen.tools
{
    /// <summary>
    /// Measures the real time since it was started or last reset.
    /// </summary>
    public class Chronometer
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Elapsed seconds.
        /// </summary>
        public float Time => (float)stopwatch.Elapsed.TotalSeconds;

        public void Start()
        {
            stopwatch.Start();
        }

        /// <summary>
        /// Starts again from 0, and keeps running.
        /// </summary>
        public void Reset()
        {
            stopwatch.Restart();
        }
    }
}
