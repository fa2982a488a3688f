/*
 * Shows a laser-ray or scan effect object for a limited time and tracks whether the drone was
 * destroyed. Both effects share one HideEffects timer, so starting either one restarts that timer,
 * and when it fires both effects are hidden.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 关卡无人机的激光：发射激光、扫描标签卡，被电磁炮击中时记录损毁。
    /// </summary>
    public class DroneLaser : MonoBehaviour
    {
        private const float LaserDuration = 1f;
        private const float ScanDuration = 1f;

        [SerializeField] private GameObject m_LaserRay = null;
        [SerializeField] private GameObject m_ScanEffect = null;

        /// <summary>
        /// 无人机是否已被电磁炮击毁。
        /// </summary>
        public bool DroneDestroy
        {
            get;
            set;
        }

        /// <summary>
        /// 发射激光射线。
        /// </summary>
        public void RayEmitlaser()
        {
            ShowEffect(m_LaserRay, LaserDuration);
        }

        /// <summary>
        /// 扫描（标签卡）。
        /// </summary>
        /// <param name="speed">关卡游戏速度。</param>
        public void SaoMiao(float speed)
        {
            // Scan time shrinks with speed: speed 2 gives 0.5 seconds, while zero or negative
            // speed falls back to 1 second.
            ShowEffect(m_ScanEffect, ScanDuration / (speed > 0f ? speed : 1f));
        }

        /// <summary>
        /// 重置激光状态。
        /// </summary>
        public void ResetInfo()
        {
            DroneDestroy = false;
            // Cancels every pending Invoke on this component, not only HideEffects.
            CancelInvoke();
            HideEffects();
        }

        private void ShowEffect(GameObject effect, float duration)
        {
            if (effect == null)
            {
                return;
            }

            // Drops any earlier hide so an effect shown again stays up for its full duration.
            CancelInvoke(nameof(HideEffects));
            effect.SetActive(true);
            Invoke(nameof(HideEffects), duration);
        }

        private void HideEffects()
        {
            if (m_LaserRay != null)
            {
                m_LaserRay.SetActive(false);
            }

            if (m_ScanEffect != null)
            {
                m_ScanEffect.SetActive(false);
            }
        }
    }
}
