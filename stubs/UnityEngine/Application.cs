// Stand-in for Unity's UnityEngine.Application: paths on disk, the real platform, quitting.
//
// Host API (not Unity's): Application.SetDataPath(string) — the start sets it to <repo>/001_Assets/src/Assets.
// persistentDataPath: env UNITY_PERSISTENT_DATA_PATH, else ~/.local/share/<companyName>/<productName>
// (Application.SetPersistentDataPath(string) overrides it too).
// Application.Quit() only sets Application.QuitRequested (and ExitCode): the host then calls EngineLoop.Quit() and exits.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26,
        Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34,
        Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42, Hungarian = 18
    }

    public static class Application
    {
        static string s_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        static string s_PersistentPath;

        public static void SetDataPath(string path) => s_DataPath = Path.GetFullPath(path);
        public static void SetPersistentDataPath(string path) => s_PersistentPath = Path.GetFullPath(path);

        /// <summary>
        /// Unity's companyName and productName are read-only; here they can be set, and the
        /// persistent and cache folders are built from them.
        /// </summary>
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Drone";
        public static string version { get; set; } = "1.0";

        public static string dataPath => s_DataPath;
        public static string streamingAssetsPath => Path.Combine(s_DataPath, "StreamingAssets");
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    s_PersistentPath = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env)
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", companyName, productName);
                }
                Directory.CreateDirectory(s_PersistentPath);
                return s_PersistentPath;
            }
        }
        public static string temporaryCachePath
        {
            get { var p = Path.Combine(Path.GetTempPath(), companyName, productName); Directory.CreateDirectory(p); return p; }
        }

        /// <summary>
        /// Only WindowsPlayer, OSXPlayer or LinuxPlayer come back, and any other OS counts as
        /// Linux; Unity also reports its editor and mobile platforms.
        /// </summary>
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Fixed to true, where Unity gives false in the Editor outside Play mode; isFocused
        /// likewise ignores real window focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Taken from the UI culture: an English name of "French (France)" parses to
                // French, and the invariant culture, whose name is empty, gives English.
                var c = System.Globalization.CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    return c.Name.Contains("TW") || c.Name.Contains("HK") || c.Name.Contains("Hant") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                return Enum.TryParse<SystemLanguage>(c.EnglishName.Split(' ')[0], out var l) ? l : (c.Name.Length == 0 ? SystemLanguage.English : SystemLanguage.Unknown);
            }
        }

        // Like Unity, looks only at the interfaces: any up, non-loopback one counts as a local network.
        public static NetworkReachability internetReachability
        {
            get
            {
                foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                        ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                        return NetworkReachability.ReachableViaLocalAreaNetwork;
                return NetworkReachability.NotReachable;
            }
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, string.Empty, type);
        internal static void RaiseQuitting() => quitting?.Invoke();

        // The host watches this to end the loop.
        public static bool QuitRequested { get; private set; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            QuitRequested = true;
            ExitCode = exitCode;
            Debug.Log("Application.Quit");
        }
        public static int ExitCode { get; private set; }

        // No browser here: the request is logged for the person at the console.
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }
}
