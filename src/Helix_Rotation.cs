/*
 * Spins this transform and its first child about their local z axis each frame at separate
 * degrees-per-second speeds; the child also inherits the parent's spin.
 */
using UnityEngine;

public class Helix_Rotation : MonoBehaviour {
    
    public float PivotSpeed;
    public float HelixSpeed;

    private Transform Pivot;
    private Transform Helix;

	void Start ()
    {
        Pivot = transform;
        Helix = transform.GetChild(0).transform;
	}

	void Update ()
    {
        Pivot.transform.Rotate(-Vector3.back * Time.deltaTime * PivotSpeed);
        Helix.transform.Rotate(-Vector3.back * Time.deltaTime * HelixSpeed);

    }
}
