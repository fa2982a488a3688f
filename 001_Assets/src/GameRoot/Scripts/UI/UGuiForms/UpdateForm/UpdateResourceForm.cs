/*
 * Shows resource-update progress by copying a progress value and a status text into a serialized
 * slider and text label.
 */
using GameFramework;
using GameFramework.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 更新资源界面。
    /// </summary>
    public class UpdateResourceForm : MonoBehaviour
    {
        #region 字段

        [SerializeField]
        private Text m_DescriptionText = null;
        [SerializeField]
        private Slider m_ProgressSlider = null;

        #endregion

        #region 方法

        /// <summary>
        /// Progress is written to the slider unchanged, so it should lie within the slider's
        /// configured range.
        /// </summary>
        public void SetProgress(float progress, string description)
        {
            m_ProgressSlider.value = progress;
            m_DescriptionText.text = description;
        }
        
        #endregion
    }
}
