/*
 * Spins its object every frame by Speed, read as Euler degrees per second, about its local axes.
 */
using UnityEngine;

public class Gatcha_Rotation : MonoBehaviour {
    public Vector3 Speed;
	void Update () {
        transform.Rotate(Speed * Time.deltaTime);
    }
}
