/*
 * Fills one row of the activation record list from an ActivationRecordInfo, and blanks the row
 * again when it is recycled.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 激活列表项
    /// </summary>
    public class ActivationRecordItem : MonoBehaviour
    {
        [SerializeField] private Text m_IDText;                         // ID文本
        [SerializeField] private Text m_SNCodeText;                     // 飞机SN码
        [SerializeField] private Text m_StatusText;                     // 激活状态文本
        [SerializeField] private Text m_TimeText;                       // 激活时间

        /// <summary>
        /// 初始化激活记录
        /// </summary>
        public void Initialize(int id, ActivationRecordInfo info)
        {
            m_IDText.text = string.Format("{0}", id);
            // A null SN code shows as empty text.
            m_SNCodeText.text = info.SNCode ?? "";
            // Status 1 shows as activated in a highlight colour; any other value shows as
            // cancelled in white, using rich text colour tags.
            m_StatusText.text = info.Status == 1 ? "<color=#83EDDA>已激活</color>" : "<color=#FFFFFF>取消激活</color>";
            // The record's millisecond timestamp is turned into a DateTime by DateTimeUtility.
            DateTime dateTime = DateTimeUtility.GetDateTime(info.Millisecond);
            m_TimeText.text = string.Format("{0:yyyy/MM/dd HH:mm:ss}", dateTime);
        }

        /// <summary>
        /// 回收激活记录
        /// </summary>
        public void Shutdown()
        {
            m_IDText.text = null;
            m_SNCodeText.text = null;
            m_StatusText.text = null;
            m_TimeText.text = null;
        }
    }
}
