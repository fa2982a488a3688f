/*
 * Caches the message display component from the framework registry during custom component
 * initialization, with no shutdown step.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取提示信息组件。
        /// </summary>
        public static ShowMessageMgr ShowMessageMgr
        {
            get;
            private set;
        }

        static partial void InitShowMessageMgr()
        {
            ShowMessageMgr = UnityGameFramework.Runtime.GameEntry.GetComponent<ShowMessageMgr>();
        }
    }
}
