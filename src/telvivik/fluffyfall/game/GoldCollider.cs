/*
 * Shows, spins and hides a pickup, and credits a FluffyGameController that touches its trigger.
 * Pop enables the renderers and collider and starts spinning. Depop stops the spin and disables
 * them. On a valid touch, the controller is credited, the pickup hides, and then OnGoldCollected
 * fires.
 */
namespace telvivik.fluffyfall.game
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class GoldCollider : MonoBehaviour
	{
		public event Action OnGoldCollected;

		[SerializeField] private MeshRenderer goldRenderer;
		[SerializeField] private MeshRenderer auraRenderer;
		[SerializeField] private SphereCollider gCollider;

		public void Start()
		{
		}

		public void Pop()
		{
			// Stops any earlier spin so that repeated Pop calls don't stack rotations.
			StopAllCoroutines();
			goldRenderer.enabled = true;
			auraRenderer.enabled = true;
			gCollider.enabled = true;
			StartCoroutine(this.RotateCoroutine());
		}

		private IEnumerator RotateCoroutine()
		{
			while (true)
			{
				// Spins the first child, which must exist, at 100, 200 and 300 degrees per second.
				transform.GetChild(0).transform.Rotate(
					100f * Time.deltaTime,
					200f * Time.deltaTime,
					300f * Time.deltaTime);

				yield return new WaitForEndOfFrame();
			}
		}

		public void Depop()
		{
			StopAllCoroutines();
			goldRenderer.enabled = false;
			gCollider.enabled = false;
			auraRenderer.enabled = false;
		}

		private void Collect(Transform fluffy)
		{
			StopAllCoroutines();
			Depop();
		}

		private void OnTriggerEnter(Collider other)
		{
			FluffyGameController fluffy = other.GetComponent<FluffyGameController>();

			if (fluffy)
			{
				fluffy.CollectGold();
				Collect(other.transform);
				this.OnGoldCollected?.Invoke();
			}
		}
	}
}
