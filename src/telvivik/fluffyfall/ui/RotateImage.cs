using UnityEngine;

namespace telvivik.fluffyfall.ui {
	public class RotateImage : MonoBehaviour 
	{
		[SerializeField]
		[Range(-100, 100)]
		private float speed = 5;

		// Update is called once per frame
		void Update() 
		{
			// Speed is in degrees per second around Z; a negative value turns the image clockwise.
			transform.Rotate(Vector3.forward, speed * Time.deltaTime);
		}
	}
}
