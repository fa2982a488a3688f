/*
 * Displays one course level tip: Initialized sets the background sprite and the tip text, and the
 * item holds no other state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 课程关卡提示信息项
    /// </summary>
    public class LevelTipItem : MonoBehaviour
    {
        #region 序列化字段
        /// <summary>
        /// 提示文本背景图
        /// </summary>
        [SerializeField] private Image m_TipBackground;
        /// <summary>
        /// 提示文本
        /// </summary>
        [SerializeField] private Text m_TipText;

        #endregion
        /// <summary>
        /// 初始化课程关卡提示信息
        /// </summary>
        public void Initialized(Sprite sprite, string contents)
        {
            m_TipBackground.overrideSprite = sprite;
            m_TipText.text = contents;
        }
    }
}
