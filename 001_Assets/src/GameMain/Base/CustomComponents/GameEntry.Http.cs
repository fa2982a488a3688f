/*
 * Caches the HTTP component, initializes it and then refreshes its official URL, in that order,
 * and shuts it down when the application quits.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取网络请求组件。
        /// </summary>
        public static HttpComponent Http
        {
            get;
            private set;
        }

        static partial void InitHttp()
        {
            Http = UnityGameFramework.Runtime.GameEntry.GetComponent<HttpComponent>();
            Http.Initialize();
            Http.RefreshOfficialUrl();
        }

        static partial void ShutdownHttp()
        {
            Http.Shutdown();
        }
    }
}
