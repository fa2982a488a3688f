// Stand-in for Unity's SystemInfo and QualitySettings: facts of the machine it runs on; quality settings held.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Fixed 0 here; Unity reports the graphics device's memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static int graphicsDeviceVendorID => 0;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static bool softParticles { get; set; }
        public static ShadowQuality shadows { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static int pixelLightCount { get; set; }
        public static bool billboardsFaceCameraPosition { get; set; }
        public static int antiAliasing { get; set; }
        public static int masterTextureLimit { get; set; }
        static int s_Level;
        /// <summary>
        /// Only stores the index; Unity also applies that level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) => s_Level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = index;
        public static int GetQualityLevel() => s_Level;
    }
}
