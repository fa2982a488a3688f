/*
 * Reads the drone type saved in PlayerPrefs.
 */
using UnityEngine;

namespace Modules.Communication
{
    public class UserUtils
    {
        private const string DRONE_TYPE_KEY = "drone_type";

        /// <summary>
        /// 当前用户选择的飞机类型（3 为室内机型，限高 8 米）
        /// </summary>
        public static int getDroneType()
        {
            // Falls back to 0 when no value has been stored under the key.
            return PlayerPrefs.GetInt(DRONE_TYPE_KEY, 0);
        }
    }
}
