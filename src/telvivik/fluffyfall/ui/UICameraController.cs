using UnityEngine;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// The camera the menus render with. It is switched off, with its audio listener, while a
    /// screen with its own camera (the turnaround) is shown.
    /// </summary>
    public class UICameraController : MonoBehaviour
    {
        [SerializeField]
        private Camera mainCamera;
        [SerializeField]
        private AudioListener cameraListener;

        public Camera MainCamera
        {
            get { return mainCamera; }
        }

        public void Enable()
        {
            mainCamera.enabled = true;
            if (cameraListener)
                cameraListener.enabled = true;
        }

        public void Disable()
        {
            mainCamera.enabled = false;
            if (cameraListener)
                cameraListener.enabled = false;
        }
    }
}
