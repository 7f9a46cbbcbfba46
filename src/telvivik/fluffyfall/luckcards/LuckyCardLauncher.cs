/*
 * Additively loads the luck card scene and hands the caller's callback to the LuckyCardManager
 * found there, so the chosen SpinReward reaches the caller. Failures while starting the load or
 * launching the screen are logged and answered with SpinReward.error. UnloadMiniGame removes the
 * scene again.
 */
using telvivik.fluffyfall.luckyspin;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace telvivik.fluffyfall.luckcards
{
    public static class LuckyCardLauncher
    {
        private const string LUCKY_CARD_SCENE_NAME = "LuckCard";

        public static void LaunchMiniGame(System.Action<SpinReward> callback)
        {
            try
            {
                // Declared as null first so the lambda can refer to itself and unsubscribe after
                // the first matching load.
                UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onSceneLoaded = null;
                onSceneLoaded = (scene, mode) =>
                {
                    // sceneLoaded fires for every scene load, so only the luck card scene is
                    // handled.
                    if (scene.name == LUCKY_CARD_SCENE_NAME)
                    {
                        SceneManager.sceneLoaded -= onSceneLoaded;
                        try
                        {
                            System.Action<SpinReward> onCardSelected =
                            (SpinReward reward) =>
                            {
                                callback(reward);
                            };
                            Object.FindObjectOfType<LuckyCardManager>().LaunchScreen(onCardSelected);
                        }
                        catch (System.Exception e)
                        {
                            Kilogger.Error(e);
                            Kilogger.Error("SmThing went wrong on luck cards launch");
                            callback(SpinReward.error);
                        }
                    }
                };

                // The load is asynchronous, so the handler is in place before the scene finishes
                // loading.
                SceneManager.LoadSceneAsync(LUCKY_CARD_SCENE_NAME, LoadSceneMode.Additive);
                SceneManager.sceneLoaded += onSceneLoaded;
            }
            catch (System.Exception e)
            {
                Kilogger.Error(e);
                Kilogger.Error("SmThing went wrong on luck cards launch");
                callback(SpinReward.error);
            }
        }


        public static void UnloadMiniGame()
        {
            SceneManager.UnloadSceneAsync(LUCKY_CARD_SCENE_NAME);
        }
    }
}
