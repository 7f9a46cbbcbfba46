// Stand-in for Unity's UnityEngine.Random: one shared generator (System.Random).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		// In [0, 1], both ends included.
		public static float value => rng.Next(0x1000001) / (float)0x1000000;
		// Float: max included. Int: max excluded (min when max <= min).
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
		public static Vector3 insideUnitSphere
		{
			get { while (true) { var p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f); if (p.sqrMagnitude <= 1f) return p; } }
		}
	}
}
