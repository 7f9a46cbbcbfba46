/*
 * Toggles one calendar day's Cache object: IsAvailable(true) deactivates it and false activates
 * it.
 */
using UnityEngine;

namespace telvivik.fluffyfall.calendar
{
	public class RewardCalendarSection : MonoBehaviour
	{

		[SerializeField]
		private GameObject Cache;

		public void IsAvailable(bool value)
		{
			Cache.SetActive(!value);
		}

	}
}
