/*
 * Caches the station module component from the framework registry during startup; no shutdown step
 * is defined.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取基站组件。
        /// </summary>
        public static StationModule StationModule
        {
            get;
            private set;
        }

        static partial void InitStationModule()
        {
            StationModule = UnityGameFramework.Runtime.GameEntry.GetComponent<StationModule>();
        }
    }
}
