/*
 * Settings button for a sound level that moves up one level per press and wraps after the last;
 * the enum value also serves as the state index.
 */
using telvivik.fluffyfall.data;
using System;

namespace telvivik.fluffyfall.ui
{
    public class VolumeButton : MultiStateButton<Settings.SoundLevel>
    {
        protected override Settings.SoundLevel GetNextState(Settings.SoundLevel state)
        {
            // off, low, medium, high, then back to off.
            return (Settings.SoundLevel) (((int)state + 1) % Enum.GetValues(typeof(Settings.SoundLevel)).GetLength(0));
        }

        /// <summary>
        /// The state index is the enum's own value, so level order and index order match.
        /// </summary>
        protected override int GetStateIndex(Settings.SoundLevel state)
        {
            return (int) state;
        }
    }
}
