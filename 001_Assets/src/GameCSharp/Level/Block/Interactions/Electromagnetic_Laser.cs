/*
 * Drives a laser on a repeating cycle. Each update advances a timer scaled by game speed, wraps it
 * at on time plus off time, and turns the laser on for the last part of each cycle. StopLaser
 * freezes it in the off state until ResetLaser restarts it from the off phase.
 */
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 电磁炮的激光：按周期开启和关闭激光，速度随关卡游戏速度变化。
    /// </summary>
    public class Electromagnetic_Laser : MonoBehaviour
    {
        [SerializeField] private GameObject m_Laser = null;
        [SerializeField] private float m_LaserOnTime = 1f;
        [SerializeField] private float m_LaserOffTime = 2f;

        private float m_Time;
        private bool m_Stopped;

        /// <summary>
        /// 激光是否开启。
        /// </summary>
        public bool LaserOn
        {
            get;
            private set;
        }

        /// <summary>
        /// 由关卡轮询驱动激光。
        /// </summary>
        /// <param name="elapseSeconds">逻辑流逝时间。</param>
        /// <param name="gameSpeed">关卡游戏速度。</param>
        public void OnUpdateGF(float elapseSeconds, float gameSpeed)
        {
            if (m_Stopped)
            {
                return;
            }

            m_Time += elapseSeconds * gameSpeed;
            float cycle = m_LaserOnTime + m_LaserOffTime;
            // At most one cycle is subtracted per call.
            if (m_Time >= cycle)
            {
                m_Time -= cycle;
            }

            // Off comes first. With 1 s on and 2 s off the cycle is 3 s, so the laser is off while
            // the timer is below 2 and on from 2 to 3.
            SetLaser(m_Time >= m_LaserOffTime);
        }

        /// <summary>
        /// 停止激光。
        /// </summary>
        public void StopLaser()
        {
            m_Stopped = true;
            SetLaser(false);
        }

        /// <summary>
        /// 重置激光。
        /// </summary>
        public void ResetLaser()
        {
            m_Stopped = false;
            m_Time = 0f;
            SetLaser(false);
        }

        private void SetLaser(bool on)
        {
            LaserOn = on;
            if (m_Laser != null && m_Laser.activeSelf != on)
            {
                m_Laser.SetActive(on);
            }
        }
    }
}
