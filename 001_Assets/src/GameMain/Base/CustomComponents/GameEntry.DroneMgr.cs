/*
 * Caches the drone manager component from the framework registry during custom component
 * initialization; it has no shutdown step.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取无人机管理组件。
        /// </summary>
        public static DroneManager DroneMgr
        {
            get;
            private set;
        }

        static partial void InitDroneMgr()
        {
            DroneMgr = UnityGameFramework.Runtime.GameEntry.GetComponent<DroneManager>();
        }
    }
}
