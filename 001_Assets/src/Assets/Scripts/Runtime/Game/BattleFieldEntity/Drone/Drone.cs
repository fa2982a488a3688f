/*
 * Shows a simulated drone and writes its dance-step id into an optional label, which callers can
 * show or hide.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 模拟无人机实体
    /// </summary>
    public class Drone : Entity
    {
        /// <summary>
        /// 舞步ID文本
        /// </summary>
        [SerializeField] private Text m_DanceIDText;

        public DroneData DroneData { get; private set; }

        public EmissionComponent EmissionComponent { get; private set; }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Looked up once at init and including inactive children, so it is found even when
            // that child starts disabled.
            EmissionComponent = GetComponentInChildren<EmissionComponent>(true);
        }

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            DroneData = userData as DroneData;
            // When data is missing, the label keeps whatever it showed before.
            if (DroneData == null)
            {
                return;
            }

            if (m_DanceIDText != null)
            {
                m_DanceIDText.text = string.Format("{0}", DroneData.DanceID);
            }
        }

        /// <summary>
        /// 显示或隐藏舞步ID
        /// </summary>
        public void ShowOrHideDanceID(bool show)
        {
            // Does nothing when no label is assigned in the inspector.
            if (m_DanceIDText != null)
            {
                m_DanceIDText.gameObject.SetActive(show);
            }
        }
    }
}
