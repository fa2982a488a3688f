/*
 * Caches the camera manager component from the framework's component registry when the entry's
 * custom components are initialized.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取相机管理组件。
        /// </summary>
        public static CameraManager CameraManager
        {
            get;
            private set;
        }

        static partial void InitCameraManager()
        {
            CameraManager = UnityGameFramework.Runtime.GameEntry.GetComponent<CameraManager>();
        }
    }
}
