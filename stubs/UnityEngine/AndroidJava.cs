// Stand-in for Unity's UnityEngine.AndroidJavaObject / AndroidJavaClass (the JNI bridge). There is
// no Java VM; it answers the Java names the game reaches and throws for any other, as a missing Java
// class or member would:
// - com.unity3d.player.UnityPlayer.currentActivity: the game's activity, with the ad network behind
//   it: isAdAvailable(location) answers true; showRewardedAd / showInterstitialAd answer on a later
//   frame the way UnitySendMessage does, by sending RewardedAdDone / InterstitialAdDone ("true") to
//   the GameObject whose script declares that method.
// - com.ixtarex.PublishingSDK.UnitySupport.Init(activity): accepted, does nothing.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        static readonly AndroidJavaObject currentActivity = new AndroidJavaObject("currentActivity");

        readonly string javaName;

        internal AndroidJavaObject(string javaName) { this.javaName = javaName; }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (javaName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (FieldType)(object)currentActivity;
            throw Missing(fieldName);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            if (javaName == "com.ixtarex.PublishingSDK.UnitySupport" && methodName == "Init")
                return;
            throw Missing(methodName);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            if (this == currentActivity && methodName == "isAdAvailable")
                return (ReturnType)(object)true;
            throw Missing(methodName);
        }

        public void Call(string methodName, params object[] args)
        {
            if (this == currentActivity && methodName == "showRewardedAd")
                UnitySendMessage.Later("RewardedAdDone", "true");
            else if (this == currentActivity && methodName == "showInterstitialAd")
                UnitySendMessage.Later("InterstitialAdDone", "true");
            else
                throw Missing(methodName);
        }

        Exception Missing(string member)
        {
            return new InvalidOperationException("java.lang.NoSuchFieldError or NoSuchMethodError: " + javaName + "." + member);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>
    /// Delivers the activity's answers on a later frame from a hidden GameObject kept across scenes,
    /// the way the Android player delivers UnitySendMessage.
    /// </summary>
    class UnitySendMessage : MonoBehaviour
    {
        static UnitySendMessage runner;

        internal static void Later(string methodName, string message)
        {
            if (!runner)
            {
                var go = new GameObject("UnitySendMessage");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<UnitySendMessage>();
            }
            runner.StartCoroutine(Send(methodName, message));
        }

        static IEnumerator Send(string methodName, string message)
        {
            yield return null;
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (MonoBehaviour script in FindObjectsOfType<MonoBehaviour>())
            {
                if (script.GetType().GetMethod(methodName, any) != null)
                {
                    script.gameObject.SendMessage(methodName, message);
                    yield break;
                }
            }
            Debug.LogError("UnitySendMessage: no object receives " + methodName);
        }
    }
}
