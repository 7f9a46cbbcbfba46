/*
 * Settings button for the control type: each press moves to the next enum value, and that value
 * also serves as the state's index.
 */
using telvivik.fluffyfall.data;
using System;

namespace telvivik.fluffyfall.ui
{
    public class ControlsButton : MultiStateButton<Settings.Control>
    {
        /// <summary>
        /// The modulo over the member count wraps the last state to 0; with two members, (1 + 1) %
        /// 2 = 0.
        /// </summary>
        protected override Settings.Control GetNextState(Settings.Control state)
        {
            // touch and gyroscope alternate.
            return (Settings.Control) (((int)state + 1) % Enum.GetValues(typeof(Settings.Control)).GetLength(0));
        }

        protected override int GetStateIndex(Settings.Control state)
        {
            return (int) state;
        }
    }
}
