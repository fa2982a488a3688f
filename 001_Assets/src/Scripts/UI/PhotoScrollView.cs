/*
 * A recycled list of SnapInfo cells that also reports reaching the bottom. UpdateCell hands every
 * cell the form and user ID stored by InitProperties, so InitProperties must run first.
 */
using System;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 相册界面的循环滚动列表
    /// </summary>
    public class PhotoScrollView : CircularScrollView<PhotoItem, SnapInfo>
    {
        private PhotographsForm m_PhotographsForm = null;
        private string m_UserID = null;
        private bool m_AtBottom = false;

        /// <summary>
        /// 滚动到底部事件(加载下一页)
        /// </summary>
        public event EventHandler AtBottomEvent;

        public void InitProperties(PhotographsForm photographsForm, string userID)
        {
            m_PhotographsForm = photographsForm;
            m_UserID = userID;
        }

        private void Update()
        {
            if (m_ScrollRect == null)
            {
                return;
            }

            RectTransform viewport = m_ScrollRect.viewport != null ? m_ScrollRect.viewport : (RectTransform)m_ScrollRect.transform;
            // Content no taller than the viewport never counts as the bottom; otherwise the bottom
            // is a normalized position of 0 or less, and only the step from not-bottom to bottom
            // raises the event.
            bool atBottom = m_ScrollRect.content.rect.height > viewport.rect.height && m_ScrollRect.verticalNormalizedPosition <= 0f;
            if (atBottom && !m_AtBottom)
            {
                AtBottomEvent?.Invoke(this, EventArgs.Empty);
            }
            m_AtBottom = atBottom;
        }

        protected override void UpdateCell(PhotoItem cell, SnapInfo data)
        {
            cell.Initialize(m_PhotographsForm, m_UserID, data);
        }
    }
}
