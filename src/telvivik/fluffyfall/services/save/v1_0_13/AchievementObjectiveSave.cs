/*
 * Serializable save record of one achievement objective: its name, id, overall progress starting
 * at 0, and its StepSave entries.
 */
using System.Collections.Generic;
using UnityEngine;
using telvivik.fluffyfall.data;
using quarefen.tools.networking;
using telvivik.fluffyfall.services.save.v1_0_13;
using System;
using quarefen.tools.debug;
using quarefen.core;

namespace telvivik.fluffyfall.services.save.v1_0_13
{
    [Serializable]
	public class AchievementObjectiveSave {

		public string name;
		public string id;
		public float progress = 0;
		public List<StepSave> steps;
	}
}
