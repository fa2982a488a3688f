/*
 * Holds shared settings: HeadInfo carries a header's length, duration, per-axis min and max bounds
 * and drone count, while Constants pairs fixed folder-name strings with mutable static fields read
 * and written as global state. The path properties are rebuilt from Unity's data folders on every
 * access, each ending in a slash so file names can be appended directly.
 */
using UnityEngine;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Modules.Communication
{
    public class HeadInfo
    {
        public int danLen;
        public double sec;
        /// <summary>
        /// Each axis has its own min and max pair, and nothing here checks that min is not above
        /// max.
        /// </summary>
        public double x_min, x_max, y_min, y_max, z_min, z_max;
        public int droneNum;
        public override string ToString()
        {
            return "HeadInfo{" +
                   "danLen=" + danLen +
                   ", sec=" + sec +
                   ", x_min=" + x_min +
                   ", x_max=" + x_max +
                   ", y_min=" + y_min +
                   ", y_max=" + y_max +
                   ", z_min=" + z_min +
                   ", z_max=" + z_max +
                   '}';
        }
    }
    public class Constants
    {
        public const int FIRMWARE_VERSION_DEFAULT = 0;
        public const string ELRILOR = "Elrilor/";
	    public const string LEDDI = "Leddi/";
        public const string EDU = "edu/";
        public const string FYLOS = "Fylos/";
        /// <summary>
        /// This is static rather than const, so its value can change at run time; it starts at 0.
        /// </summary>
        public static byte DEVICE_CONFIG = 0;
        public static bool IS_UAV_CONN = false;
        public static string DATA_PATH { get { return Application.persistentDataPath + "/"; } }
        public static string MAT_PATH { get { return Application.streamingAssetsPath + "/mat/"; } }
        public static bool IS_READY_FLY = false;
	    public static bool agpsdownloadflag = true;
        public static int CURRENT_DANCE_ID = 0;
        public static bool FIRMWARE_NEED_UPDATE = false;
        public static bool IS_LOW_DANCE = false;
        public static bool IS_OUT_ENTER_SETTING_ACTIVITY = true;
        //是否远程切换飞行范围
        public static bool isChangeRange = false;
        //是否正在飞行前读取配置
        public static bool readCinfiging = false;

        /// <summary>
        /// These arrays default to null, so readers must check for null before use.
        /// </summary>
        public static byte[] location0Data;
        public static byte[] locationDataTag;
        public static byte[] locationDataAnchor;
        public static byte[] locationDataRepeater;
    }
}
