/*
 * Caches the chapter info component from the framework registry and initializes it. Shutdown is
 * forwarded to it when the application quits.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取章节信息组件。
        /// </summary>
        public static ChapterInfoComponent ChapterInfo
        {
            get;
            private set;
        }

        static partial void InitChapterInfo()
        {
            ChapterInfo = UnityGameFramework.Runtime.GameEntry.GetComponent<ChapterInfoComponent>();
            ChapterInfo.Initialize();
        }

        static partial void ShutdownChapterInfo()
        {
            ChapterInfo.Shutdown();
        }
    }
}
