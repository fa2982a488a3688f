using UnityEngine;

namespace GameMain
{
    public static class VibrateUtility
    {
        /// <summary>
        /// 启动振动
        /// </summary>
        public static void Vibrate(long millisecond = 230)
        {
#if UNITY_ANDROID && !UNITY_EDITOR
    VibrateOnAndroid(millisecond);
#elif UNITY_IPHONE && !UNITY_EDITOR
    VibrateOniOS();
#endif
        }

        private static void VibrateOnAndroid(long millisecond)
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                string serviceName = new AndroidJavaClass("android.app.Service").GetStatic<string>("VIBRATOR_SERVICE");
                currentActivity.Call<AndroidJavaObject>("getSystemService", serviceName)
                    .Call("vibrate", millisecond);
            }
        }

        private static void VibrateOniOS()
        {
        }
    }
}
