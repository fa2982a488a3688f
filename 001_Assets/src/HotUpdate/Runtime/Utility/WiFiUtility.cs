/*
 * Opens the system Wi-Fi settings and reads the current network name, branching on
 * Application.platform. Android uses an intent, macOS opens the Network preference pane and the
 * remaining platforms use the Windows settings URI, while the iOS method body is empty. The
 * network name is read only on Windows, by parsing netsh output. Android returns null, iOS returns
 * a fixed string and other platforms return an empty string.
 */
using UnityEngine;
using System.Diagnostics;
using System.IO;

namespace GameMain
{
    public static class WiFiUtility
    {
        /// <summary>
        /// 打开 WiFi 设置页
        /// </summary>
        public static void OpenWiFiSettings()
        {
            // Any platform not matched here, Linux included, falls through to the Windows branch.
            if (Application.platform == RuntimePlatform.Android)
                OpenWiFiSettingsOnAndroid();
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
                OpenWiFiSettingsOniOS();
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                OpenWiFiSettingsOnOSX();
            else
                OpenWiFiSettingsOnWindows();
        }

        private static void OpenWiFiSettingsOnWindows()
        {
            // The ms-settings URI is handed to the shell, which opens the Wi-Fi page of the
            // Windows Settings app.
            Process.Start("ms-settings:network-wifi");
        }

        private static void OpenWiFiSettingsOnOSX()
        {
            // The macOS open command launches the Network preference pane at this path.
            Process.Start("open", "/System/Library/PreferencePanes/Network.prefPane/");
        }

        private static void OpenWiFiSettingsOniOS()
        {
        }

        private static void OpenWiFiSettingsOnAndroid()
        {
            // The Unity activity starts an intent with the WIFI_SETTINGS action, which brings the
            // system Wi-Fi screen to the front.
            AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", new object[] { "android.settings.WIFI_SETTINGS" });
            currentActivity.Call("startActivity", intent);
        }


        /// <summary>
        /// 获取当前 WiFi 名
        /// </summary>
        /// <returns>The wifi name.</returns>
        public static string GetWiFiName()
        {
            if (Application.platform == RuntimePlatform.Android)
                return GetWiFiNameOnAndroid();
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                return GetWiFiNameOnIOS();
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                return GetWiFiNameOnWindows();
            // Platforms other than Android, iOS and Windows get an empty string.
            return "";
        }

        // WINDOWS下使用netsh命令获取SSID
        private static string GetWiFiNameOnWindows()
        {
            string SSID = "";
            Process p = new Process();

            p.StartInfo.FileName = "cmd.exe";
            // /C makes cmd exit once netsh finishes, so the output stream ends and WaitForExit
            // returns.
            p.StartInfo.Arguments = "/C netsh wlan show interfaces";
            // Redirecting standard output requires UseShellExecute to be false.
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;

            p.Start();

            StreamReader sr = p.StandardOutput;

            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                // The first line containing "SSID" (case-sensitive) is used, and the name is the
                // text from two characters after its first colon. For example, "    SSID  :
                // HomeNet" gives "HomeNet".
                if (line.Contains("SSID"))
                {
                    int index = line.IndexOf(":") + 2;
                    SSID = line.Substring(index);
                    break;
                }
            }

            p.WaitForExit();

            // Stays an empty string if no output line contains "SSID".
            return SSID;
        }

        private static string GetWiFiNameOnAndroid()
        {
            return null;
        }

        private static string GetWiFiNameOnIOS()
        {
            return "test";
        }

    }
}
