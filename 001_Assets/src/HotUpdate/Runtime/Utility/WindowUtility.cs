/*
 * Minimizes the running game. On Windows it calls the Win32 ShowWindow on the handle from
 * GetActiveWindow. On Android it sends the user to the home screen, and on macOS, iOS and any
 * unlisted platform it does nothing.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace GameMain
{
    public static class WindowUtility
    {
        /// <summary>
        /// Win32 show command that activates the window and shows it minimized.
        /// </summary>
        private const int SW_SHOWMINIMIZED = 2;
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);
        [DllImport("user32.dll")]
        static extern System.IntPtr GetActiveWindow();
        /// <summary>
        /// 最小化游戏程序
        /// </summary>
        public static void MinimizeWindow()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    MinimizeWindowOnWindows();
                    break;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    break;
                case RuntimePlatform.IPhonePlayer:
                    break;
                case RuntimePlatform.Android:
                    MinimizeWindowOnAndroid();
                    break;
            }
        }

        /// <summary>
        /// Windows平台下最小化程序
        /// </summary>
        private static void MinimizeWindowOnWindows()
        {
            // GetActiveWindow returns the active window of the calling thread, so this minimizes
            // the game only while its window is active on that thread.
            ShowWindow(GetActiveWindow(), SW_SHOWMINIMIZED);
        }

        /// <summary>
        /// Android平台下最小化程序
        /// </summary>
        private static void MinimizeWindowOnAndroid()
        {
            // Starting a MAIN intent with the HOME category brings up the launcher and moves the
            // game's activity to the background without finishing it. The using blocks release the
            // Java references afterwards.
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject launcherIntent = new AndroidJavaObject("android.content.Intent", new object[] { "android.intent.action.MAIN" }))
            {
                launcherIntent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                currentActivity.Call("startActivity", launcherIntent);
            }
        }
    }
}
