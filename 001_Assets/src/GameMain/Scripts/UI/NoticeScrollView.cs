/*
 * Circular scroll list that fills each NoticeItem cell from a NoticeInfo and passes it the owning
 * MessageForm.
 */
namespace GameMain
{
    /// <summary>
    /// 消息界面的循环滚动列表
    /// </summary>
    public class NoticeScrollView : CircularScrollView<NoticeItem, NoticeInfo>
    {
        private MessageForm m_MessageForm = null;

        /// <summary>
        /// Until this is called, UpdateCell passes null as the form.
        /// </summary>
        public void InitProperties(MessageForm messageForm)
        {
            m_MessageForm = messageForm;
        }

        protected override void UpdateCell(NoticeItem cell, NoticeInfo data)
        {
            cell.Initialize(data, m_MessageForm);
        }
    }
}
