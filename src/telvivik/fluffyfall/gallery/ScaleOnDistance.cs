using UnityEngine;

namespace telvivik.fluffyfall.gallery {
	// used on gallery items to visually appear in the foreground/background
	public class ScaleOnDistance : MonoBehaviour {
		[SerializeField] AnimationCurve scaleCurve;

		/// <summary>
		/// Distance from the centre goes through the curve, so farther items look smaller or larger
		/// as the curve sets.
		/// </summary>
		public void UpdateDistance(float distance) {
			transform.localScale = Vector3.one * scaleCurve.Evaluate(distance);
		}

		public float GetScale() {
			return transform.localScale.x;
		}
	}
}
