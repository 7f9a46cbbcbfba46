// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: Evaluate interpolates between keys (sorted by time),
// cubic Hermite with the keys' tangents; a tangent left absent (NaN) takes the segment's straight slope, so keys
// with no tangents at all give linear interpolation. Outside the keys the curve holds the first/last value.
using System;

namespace UnityEngine
{
	[Serializable]
	public class Keyframe
	{
		public float time, value, inTangent = float.NaN, outTangent = float.NaN;
		public Keyframe() { }
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
		public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value) { this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			int i = 1;
			while (i < keys.Length && keys[i].time <= time) i++;
			if (i == keys.Length) return keys[i - 1].value;
			Keyframe k0 = keys[i - 1], k1 = keys[i];
			float dt = k1.time - k0.time, s = (time - k0.time) / dt, slope = (k1.value - k0.value) / dt;
			float m0 = float.IsNaN(k0.outTangent) ? slope : k0.outTangent, m1 = float.IsNaN(k1.inTangent) ? slope : k1.inTangent;
			float s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * m0 + (3 * s2 - 2 * s3) * k1.value + (s3 - s2) * dt * m1;
		}
	}
}
