/*
 * Each frame, stretches this UI element into a bar from anchor to dot, centered at their midpoint
 * and rotated along the gap. For anchor (0,0) and dot (0,10) at scale 1, it gets center (0,5),
 * width 10 and angle 90 degrees.
 */
using UnityEngine;

namespace quarefen.virtualinput
{
    public class LineToDot : MonoBehaviour
    {
        [SerializeField] private RectTransform dot = null;
        [SerializeField] private RectTransform anchor = null;

        private RectTransform rectTransform;


        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        // Update is called once per frame
        void Update()
        {
            rectTransform.position = anchor.position + (dot.position - anchor.position) * 0.5f;
            // Dividing by lossyScale.x turns the world distance into the local width that
            // sizeDelta uses.
            rectTransform.sizeDelta = new Vector2((dot.position - anchor.position).magnitude / transform.lossyScale.x, rectTransform.sizeDelta.y);
            rectTransform.rotation = Quaternion.AngleAxis(Vector3.SignedAngle(dot.position - anchor.position, Vector3.right, -Vector3.forward), Vector3.forward);
        }
    }
}
