/*
 * Fills one dance position row from a drone, showing its dance ID and its world position scaled by
 * 100 as text. Shutdown clears all four texts so the row can be filled again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 舞蹈位置菜单项组件
    /// </summary>
    public class DancePositionItem : MonoBehaviour
    {
        /// <summary>
        /// ID文本
        /// </summary>
        [SerializeField] private Text m_IDText;

        /// <summary>
        /// X坐标文本
        /// </summary>
        [SerializeField] private Text m_XPositionText;

        /// <summary>
        /// Y坐标文本
        /// </summary>
        [SerializeField] private Text m_YPositionText;

        /// <summary>
        /// Z坐标文本
        /// </summary>
        [SerializeField] private Text m_ZPositionText;

        /// <summary>
        /// 初始化组件头信息
        /// </summary>
        public void Initialize(Drone drone)
        {
            var id = drone.DroneData.DanceID;
            Vector3 position = drone.CachedTransform.position;
            // Positions are scaled by 100 before display. For example, an x of 1.234 becomes 123.4
            // and shows as "123" through the F0 format below.
            var x = position.x * 100;
            var z = position.z * 100;
            var y = position.y * 100;
            // D2 pads the ID to at least two digits, so 5 shows as "05". The D format only accepts
            // integer values.
            m_IDText.text = string.Format("{0:D2}", id);
            m_XPositionText.text = string.Format("{0:F0}", x);
            m_YPositionText.text = string.Format("{0:F0}", z);
            m_ZPositionText.text = string.Format("{0:F0}", y);
        }

        /// <summary>
        /// 关闭菜单项
        /// </summary>
        public void Shutdown()
        {
            m_IDText.text = null;
            m_XPositionText.text = null;
            m_YPositionText.text = null;
            m_ZPositionText.text = null;
        }
    }
}
