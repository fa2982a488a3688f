/*
 * Caches the external data component from the framework registry, initializes it on startup, and
 * shuts it down when the application quits.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取外部数据组件。
        /// </summary>
        public static ExternalDataComponent ExternalData
        {
            get;
            private set;
        }

        static partial void InitExternalData()
        {
            ExternalData = UnityGameFramework.Runtime.GameEntry.GetComponent<ExternalDataComponent>();
            ExternalData.Initialize();
        }

        static partial void ShutdownExternalData()
        {
            ExternalData.Shutdown();
        }
    }
}
