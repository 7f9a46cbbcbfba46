// Stand-in for Unity's UnityEngine.Mathf: float maths helpers (Lerp clamps t; Sign(0) is 1; RoundToInt rounds halves to even).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Float maths helpers as Unity gives them: SmoothDamp reuses Vector3.SmoothDamp on the x axis
	/// alone, and PerlinNoise reads a permutation table shuffled once with a fixed seed.
	/// </summary>
	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Abs(float f) => Math.Abs(f);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

		// Critically damped spring towards target (without a time step, the frame's Time.deltaTime).
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) => SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			Vector3 v = new Vector3(currentVelocity, 0f, 0f);
			float r = Vector3.SmoothDamp(new Vector3(current, 0f, 0f), new Vector3(target, 0f, 0f), ref v, smoothTime, maxSpeed, deltaTime).x;
			currentVelocity = v.x;
			return r;
		}

		// Gradient noise in [0, 1], 0.5 on integer points, repeating every 256 units.
		static readonly int[] perm = MakePerm();
		static int[] MakePerm()
		{
			var r = new System.Random(7); var p = new int[512];
			for (int i = 0; i < 256; i++) p[i] = i;
			for (int i = 255; i > 0; i--) { int j = r.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
			for (int i = 0; i < 256; i++) p[i + 256] = p[i];
			return p;
		}
		static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
		static float Grad(int h, float x, float y) => ((h & 1) == 0 ? x : -x) + ((h & 2) == 0 ? y : -y);
		static float Mix(float a, float b, float t) => a + (b - a) * t;
		public static float PerlinNoise(float x, float y)
		{
			float fx = (float)Math.Floor(x), fy = (float)Math.Floor(y);
			int xi = (int)fx & 255, yi = (int)fy & 255;
			x -= fx; y -= fy;
			float u = Fade(x), v = Fade(y);
			int a = perm[xi] + yi, b = perm[xi + 1] + yi;
			float n = Mix(Mix(Grad(perm[a], x, y), Grad(perm[b], x - 1, y), u), Mix(Grad(perm[a + 1], x, y - 1), Grad(perm[b + 1], x - 1, y - 1), u), v);
			// Unlike Unity's PerlinNoise, which may return values slightly below 0 or above 1,
			// this stub clamps every result to [0, 1].
			return Clamp01((n + 1f) / 2f);
		}
	}
}
