/*
 * Serializable save record for one step, with completion and commit flags.
 */
using System;

namespace telvivik.fluffyfall.services.save.v1_0_13
{
	[Serializable]
	public class StepSave
	{
		public string name;
		public string id;
		public bool completed = false;
		public bool commited = false;
		/// <summary>
		/// An auto-property, so Unity's serializer, which reads fields, does not store it.
		/// </summary>
		public float LastReported { get; set; }
	}
}
