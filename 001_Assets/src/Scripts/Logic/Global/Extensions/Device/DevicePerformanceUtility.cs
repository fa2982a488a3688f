/*
 * Picks one of three performance tiers from the graphics vendor, CPU core count and memory sizes.
 * It then applies that tier in one of two ways: by switching to a Quality Settings index the
 * caller supplies, or by overwriting individual quality properties directly. Both apply paths run
 * the detection again on each call and share no state. Any tier or level other than Low, Medium
 * and High leaves the settings untouched.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 设备性能工具包
    /// </summary>
    public static class DevicePerformanceUtility
    {
        /// <summary>
        /// 检测设备性能等级
        /// </summary>
        /// <returns></returns>
        public static DevicePerformanceLevel GetDevicePerformanceLevel()
        {
            // One specific vendor ID goes straight to Low before any other test, whatever the
            // memory.
            if (SystemInfo.graphicsDeviceVendorID == 0x8086)
            {
                return DevicePerformanceLevel.Low;
            }

            // Two or fewer logical cores also force Low, so memory is only looked at on machines
            // with at least three.
            if (SystemInfo.processorCount <= 2)
            {
                return DevicePerformanceLevel.Low;
            }

            int graphicsMemory = SystemInfo.graphicsMemorySize;
            int totalMemory = SystemInfo.systemMemorySize;

            // Both sizes are in megabytes and both thresholds must hold; e.g. 3000 MB graphics
            // with 16000 MB system memory fails High on graphics and lands in Medium.
            if (graphicsMemory >= 4000 && totalMemory >= 8000)
            {
                return DevicePerformanceLevel.High;
            }

            if (graphicsMemory >= 2000 && totalMemory >= 4000)
            {
                return DevicePerformanceLevel.Medium;
            }

            // Anything below 2000 MB of graphics memory or 4000 MB of system memory falls through
            // to Low.
            return DevicePerformanceLevel.Low;
        }

        /// <summary>
        /// 根据设备性能修改相关设置
        /// </summary>
        /// <param name="lowQuality"></param>
        /// <param name="mediumQuality"></param>
        /// <param name="highQuality"></param>
        public static void ModifySettingsBasedOnPerformance(int lowQuality, int mediumQuality,int highQuality)
        {
            // The three arguments are Quality Settings level indices, and passing true also
            // applies the changes that are expensive to switch.
            var performanceLevel = GetDevicePerformanceLevel();
            switch (performanceLevel)
            {
                case DevicePerformanceLevel.Low:
                    // Set to low quality settings
                    QualitySettings.SetQualityLevel(lowQuality, true);
                    break;

                case DevicePerformanceLevel.Medium:
                    // Set to medium quality settings
                    QualitySettings.SetQualityLevel(mediumQuality, true);
                    break;

                case DevicePerformanceLevel.High:
                    // Set to high quality settings
                    QualitySettings.SetQualityLevel(highQuality, true);
                    break;
            }
        }

        /// <summary>
        /// 根据设备性能修改相关设置
        /// </summary>
        public static void ModifySettingsBasedOnPerformance()
        {
            // Unlike the index-based overload, this keeps the current quality level and only
            // overrides the properties assigned in SetQualitySettings.
            var performanceLevel = GetDevicePerformanceLevel();
            switch (performanceLevel)
            {
                case DevicePerformanceLevel.Low:
                    // Set to low quality settings
                    SetQualitySettings(QualityLevel.Low);
                    break;

                case DevicePerformanceLevel.Medium:
                    // Set to medium quality settings
                    SetQualitySettings(QualityLevel.Medium);
                    break;

                case DevicePerformanceLevel.High:
                    // Set to high quality settings
                    SetQualitySettings(QualityLevel.High);
                    break;
            }
        }

        /// <summary>
        /// Each tier assigns a fixed subset of properties. Medium and High never touch
        /// masterTextureLimit, so after Low it stays at 1 (half-resolution textures) until
        /// something else resets it.
        /// </summary>
        public static void SetQualitySettings(QualityLevel qualityLevel)
        {
            switch (qualityLevel)
            {
                case QualityLevel.Low:
                    // Low quality settings
                    QualitySettings.pixelLightCount = 2;
                    QualitySettings.masterTextureLimit = 1;
                    QualitySettings.antiAliasing = 0;
                    QualitySettings.softParticles = false;
                    QualitySettings.realtimeReflectionProbes = false;
                    QualitySettings.billboardsFaceCameraPosition = false;
                    QualitySettings.shadows = ShadowQuality.Disable;
                    // A vSyncCount of 0 turns vertical sync off, so the frame rate is not tied to
                    // the display on Low.
                    QualitySettings.vSyncCount = 0;
                    break;

                case QualityLevel.Medium:
                    // Medium quality settings
                    QualitySettings.pixelLightCount = 4;
                    QualitySettings.antiAliasing = 2;
                    QualitySettings.softParticles = false;
                    QualitySettings.realtimeReflectionProbes = true;
                    QualitySettings.billboardsFaceCameraPosition = true;
                    QualitySettings.shadows = ShadowQuality.HardOnly;
                    // A vSyncCount of 2 waits for every second vertical blank, capping the frame
                    // rate at half the display refresh.
                    QualitySettings.vSyncCount = 2;
                    break;

                case QualityLevel.High:
                    // High quality settings
                    QualitySettings.pixelLightCount = 4;
                    QualitySettings.antiAliasing = 8;
                    QualitySettings.softParticles = true;
                    QualitySettings.realtimeReflectionProbes = true;
                    QualitySettings.billboardsFaceCameraPosition = true;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.vSyncCount = 2;
                    break;
            }
        }

    }
}
