/*
 * Shows one notice row. Initialize sets a status marker, picks the title for the current UI
 * language and formats the update date, and a click passes the notice id back to the owning
 * MessageForm, which updates its item buttons. Shutdown drops both references so a reused row
 * holds no stale notice.
 */
using System;
using GameFramework.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class NoticeItem : MonoBehaviour
    {
        private MessageForm m_MessageForm;

        [SerializeField]
        private Button m_NoticeButton;

        [SerializeField]
        private Text m_TitleText;

        [SerializeField]
        private Text m_DateText;

        [SerializeField]
        private Image m_StatusImage;

        public NoticeInfo NoticeInfo { get; private set; }

        public Image NoticeButtonImage => m_NoticeButton.image;

        private void Awake()
        {
            m_NoticeButton.onClick.AddListener(OnNoticeButtonClickEvent);
        }

        private void OnNoticeButtonClickEvent() 
        {
            // This is Unity's overloaded bool check, so a row that was never initialized, or whose
            // form was destroyed, ignores clicks.
            if (m_MessageForm)
            {
                m_MessageForm.UpdateNoticeItemsButtonImage(NoticeInfo.noticeId);
            }
        }

        public void Initialize(NoticeInfo noticeInfo, MessageForm messageForm)
        {
            NoticeInfo = noticeInfo;
            m_MessageForm = messageForm;

            // A noticeStat of exactly 1 shows the red marker; any other value makes the marker
            // fully transparent rather than hiding its GameObject.
            m_StatusImage.color = noticeInfo.noticeStat == 1 ? Color.red : Color.clear;
            // Simplified Chinese, and any language without a field here, falls back to the base
            // title.
            m_TitleText.text = GameEntry.Localization.Language switch
            {
                Language.ChineseSimplified => noticeInfo.title,
                Language.ChineseTraditional => noticeInfo.titleTw,
                Language.English => noticeInfo.titleEn,
                Language.Korean => noticeInfo.titleKr,
                Language.Russian => noticeInfo.titleRu,
                Language.Japanese => noticeInfo.titleJa,
                _ => noticeInfo.title
            };

            DateTime dateTime = DateTimeUtility.GetDateTime(noticeInfo.updateTime);
            // The custom format prints a four-digit year, then two-digit month and day, separated
            // by dots.
            m_DateText.text = string.Format("{0:yyyy.MM.dd}", dateTime);
        }

        public void Shutdown()
        {
            m_MessageForm = null;
            NoticeInfo = default;
        }
    }
}
