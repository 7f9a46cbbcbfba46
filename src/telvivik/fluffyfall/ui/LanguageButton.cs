/*
 * Supplies the state order and button index for a multi-state button that cycles the
 * Settings.Language setting.
 */
using telvivik.fluffyfall.data;
using System;
using UnityEngine;
using static telvivik.fluffyfall.data.Settings;

namespace telvivik.fluffyfall.ui
{
    public class LanguageButton : MultiStateButton<Settings.Language>
    {
        protected override Settings.Language GetNextState(Settings.Language state)
        {
            // Wraps to the first value: with three languages, 2 + 1 becomes 0.
            return (Settings.Language) (((int)state + 1) % Enum.GetValues(typeof(Settings.Language)).GetLength(0));
        }

        protected override int GetStateIndex(Settings.Language state)
        {
            return (int) state;
        }
    }
}
