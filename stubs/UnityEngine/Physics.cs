// Stand-in for Unity's physics queries (Physics, Ray, RaycastHit, LayerMask) and the ForceMode and Space enums.
// Nothing is simulated: a raycast hits only what the host says lies in the way (Physics.SetRaycastHit).
using System;

namespace UnityEngine
{
	public static class Physics
	{
		static Collider obstacle;
		/// <summary>Stand-in setter: the collider every raycast hits until the host clears it (null).</summary>
		public static void SetRaycastHit(Collider collider) => obstacle = collider;
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(obstacle); return obstacle; }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		internal RaycastHit(Collider collider) { this.collider = collider; }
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
