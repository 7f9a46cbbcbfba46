// Stand-in for Unity's physics components: Rigidbody, Collider, BoxCollider, SphereCollider, Collision
// and ContactPoint. Nothing is simulated but motion: each fixed step a non-kinematic Rigidbody moves by its
// velocity; forces, gravity and contacts are not computed, and a Collision is built by the host and handed
// to the game's OnCollision... messages.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		public Rigidbody() { bodies.Add(this); }
		internal static void Move(float dt)
		{
			bodies.RemoveAll(b => b.destroyed);
			foreach (var b in bodies.ToArray())
				if (!b.isKinematic && b.gameObject != null && b.gameObject.activeInHierarchy) b.transform.position += b.velocity * dt;
		}
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		public void AddForce(Vector3 force, ForceMode mode) { }
		public void AddRelativeTorque(Vector3 torque) { }
		public void ResetInertiaTensor() { }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class BoxCollider : Collider { }
	public sealed class SphereCollider : Collider { }

	public class Collision
	{
		/// <summary>Stand-in constructor: a contact with the other object, its impulse and contact points.</summary>
		public Collision(GameObject other, Vector3 impulse, params ContactPoint[] contacts) { gameObject = other; this.impulse = impulse; this.contacts = contacts; }
		public GameObject gameObject { get; }
		public Vector3 impulse { get; }
		public ContactPoint[] contacts { get; }
	}

	public struct ContactPoint
	{
		/// <summary>Stand-in constructor: a contact at a world point.</summary>
		public ContactPoint(Vector3 point) { this.point = point; }
		public Vector3 point { get; }
	}
}
