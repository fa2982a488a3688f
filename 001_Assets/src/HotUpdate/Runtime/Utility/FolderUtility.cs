/*
 * Platform helpers for opening a folder and making saved media visible: Android goes through
 * MediaScannerConnection via JNI, and iOS goes through a native plugin function.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace GameMain
{
    public static class FolderUtility
    {
        [DllImport("__Internal")]
        private static extern void _RefreshMediaOniOS(string filePath, int mediaType);

        /// <summary>
        /// 用系统文件管理器打开文件夹
        /// </summary>
        public static void OpenFolder(string path)
        {
            Application.OpenURL("file://" + path);
        }

        /// <summary>
        /// Android平台下通知媒体库扫描文件夹,使相册能看到下载的文件
        /// </summary>
        public static void RefreshMediaOnAndroid(string path)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            // Each Java reference is disposed by its using block; the current activity serves as
            // the Context that scanFile needs, with null MIME types and no completion callback.
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaClass mediaScanner = new AndroidJavaClass("android.media.MediaScannerConnection"))
            {
                mediaScanner.CallStatic("scanFile", currentActivity, new string[] { path }, null, null);
            }
        }

        /// <summary>
        /// iOS平台下把文件存入系统相册(mediaType 0:视频 1:照片)
        /// </summary>
        public static void RefreshMediaOniOS(string filePath, int mediaType)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return;
            }

            // The __Internal import refers to a function linked into the app itself; the platform
            // check above keeps the call to the iOS player.
            _RefreshMediaOniOS(filePath, mediaType);
        }
    }
}
