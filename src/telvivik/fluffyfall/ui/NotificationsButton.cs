/*
 * Cycles the notification setting through the Notifications enum in value order, wrapping from the
 * last value back to the first, and uses each value's integer as its sprite and color index.
 */
using UnityEngine;
using Facebook;
using Facebook.Unity;
using System;
using UnityEngine.UI;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.ui {
	public class NotificationsButton : MultiStateButton<data.Settings.Notifications>
	{
		protected override data.Settings.Notifications GetNextState(data.Settings.Notifications state)
		{
			return (data.Settings.Notifications) (((int)state + 1) % Enum.GetValues(typeof(data.Settings.Notifications)).GetLength(0));
		}

		protected override int GetStateIndex(data.Settings.Notifications state)
		{
			return ((int) state) ;
		}
	}
}
