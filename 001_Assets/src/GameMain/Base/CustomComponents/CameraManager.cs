/*
 * Component that exposes the UI camera assigned in the Inspector; the value stays null until one
 * is assigned.
 */
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 相机管理组件。
    /// </summary>
    public class CameraManager : GameFrameworkComponent
    {
        [SerializeField]
        private Camera m_UICamera = null;

        /// <summary>
        /// 获取界面相机。
        /// </summary>
        public Camera UICamera
        {
            get
            {
                return m_UICamera;
            }
        }
    }
}
