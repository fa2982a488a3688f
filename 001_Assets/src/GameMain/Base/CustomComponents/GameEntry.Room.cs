/*
 * Caches the room manager component from the framework registry during startup; no shutdown step
 * is defined.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取房间管理组件。
        /// </summary>
        public static RoomManager Room
        {
            get;
            private set;
        }

        static partial void InitRoom()
        {
            Room = UnityGameFramework.Runtime.GameEntry.GetComponent<RoomManager>();
        }
    }
}
