/*
 * Serializable save record of death types, starting as an empty list rather than null.
 */
using telvivik.fluffyfall.missions;
using System.Collections.Generic;

namespace telvivik.fluffyfall.services.save.v1_0_13
{
	[System.Serializable]
	public class GlobalAchievementsObjectiveSave
	{
		public List<MissionsAndAchievementsManager.DeathType> deaths = new List<MissionsAndAchievementsManager.DeathType>();
	}
}
