/*
 * Keeps a splash screen alive across scene loads and later removes it by fading each image to
 * transparent white.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class LoadingScreenController : MonoBehaviour
    {
        [SerializeField]
        private GameObject splash;

        [SerializeField]
        Image[] FadeImages;

        public void Awake()
        {
            splash.gameObject.SetActive(true);
        }

        public void DisplayLoadingScreen()
        {
            DontDestroyOnLoad(gameObject);
            gameObject.SetActive(true);
            splash.gameObject.SetActive(true);
        }

        public void Destroy()
        {
            foreach (var image in FadeImages)
            {
                // Each fade takes 0.2 seconds, and each completed tween deactivates and destroys
                // the loading screen object.
                image.DOColor(new Color(1, 1, 1, 0), 0.2f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                });

            }
        }
    }

}
