// Stand-in for Unity's physics queries (Physics, Ray, RaycastHit, LayerMask) and the ForceMode and Space enums.
// Nothing is simulated: a raycast never hits.
using System;

namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; }
	}

	public struct LayerMask
	{
		// Unity's built-in layer names; -1 for any other name.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
	}

	public enum ForceMode { Acceleration }
	public enum Space { World, Self }
}
