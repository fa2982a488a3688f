/*
 * Decides whether the running device counts as a phone: Android by the physical screen diagonal,
 * iOS by the model string, and every other platform, the editor included, as not a phone.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 设备工具包
    /// </summary>
    public static class DeviceUtility
    {
        /// <summary>
        /// 是否是手机设备
        /// </summary>
        /// <returns></returns>
        public static bool IsPhone()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return IsAndroidPhone();
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return IsIPhone();
            }

            return false;
        }

        /// <summary>
        /// 安卓端是否为手机设备
        /// </summary>
        /// <returns></returns>
        private static bool IsAndroidPhone()
        {
            float dpi = Screen.dpi;
            float screenWidth = Screen.width;
            float screenHeight = Screen.height;

            // Pixels divided by dots per inch give inches; e.g. 1080×2340 at 400 dpi is about 2577
            // px, or 6.4 in, so it counts as a phone. If Screen.dpi reports 0, the division gives
            // infinity and the result is false.
            float diagonalInches = Mathf.Sqrt((screenWidth * screenWidth) + (screenHeight * screenHeight)) / dpi;
            if (diagonalInches < 7.0f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 苹果端是否为手机设备
        /// </summary>
        /// <returns></returns>
        private static bool IsIPhone()
        {
            // This is a case-sensitive substring match on the model identifier, so iPads and other
            // models return false.
            if (SystemInfo.deviceModel.Contains("iPhone"))
            {
                return true;
            }

            return false;
        }
    }
}
