/*
 * Keeps a single screen settings object. When Init is called, it applies an optional target frame
 * rate, turns off multi-touch and lowers the fullscreen resolution by a factor chosen from the
 * current screen width. A duplicate instance destroys its whole GameObject in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using quarefen.tools.editortools;

namespace telvivik.fluffyfall.ui
{
    public class ScreenManager : MonoBehaviour
    {
        private static ScreenManager instance;

        [SerializeField] private bool applyTargetFramerate;
        [SerializeField, ActivatedBy("applyTargetFramerate")] private int targetFrameRate = -1;


        public static ScreenManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<ScreenManager>();
                    if (!instance)
                        Kilogger.Warn("There is no ScreenManager but one script is trying to access it");
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance != null)
            {
                if (instance != this)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                instance = this;
            }
        }

        public void Init()
        {
            if (applyTargetFramerate)
            {
                Application.targetFrameRate = targetFrameRate;
            }

            Input.multiTouchEnabled = false;

            // Wider screens are scaled down more: 1080x1920 becomes 720x1280 at 1.5, 720x1280
            // becomes 576x1024 at 1.25, and 540x960 becomes 480x853 at 1.125, with the int cast
            // dropping the fraction.
            if (Screen.width >= 720)
            {
                if (Screen.width >= 1080)
                {
                    Screen.SetResolution((int)(Screen.width / 1.5f), (int)(Screen.height / 1.5f), true);
                } else
                {
                    Screen.SetResolution((int)(Screen.width / 1.25f), (int)(Screen.height / 1.25f), true);

                }
            } else
            {
                Screen.SetResolution((int)(Screen.width / 1.125f), (int)(Screen.height / 1.125f), true);
            }
        }
    }
}
