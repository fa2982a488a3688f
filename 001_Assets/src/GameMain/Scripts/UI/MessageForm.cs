/*
 * Shows a list of notices in a circular scroll view, plus the localized title and content of the
 * notice the user picks. Opening the form subscribes to list and detail responses and queues an
 * HTTP list request. The list response puts pinned notices first and fills the scroll view. When
 * UpdateNoticeItemsButtonImage is called with an id, the form highlights that item, shows its text
 * and queues a detail request; the detail response re-initializes the matching item. Closing
 * unsubscribes both handlers and shuts down the cached items.
 */
using System;
using System.Linq;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using GameFramework.Event;
using GameFramework.Localization;

namespace GameMain
{
    public class MessageForm : UGuiForm
    {
        /// <summary>
        /// 存储获取的消息信息
        /// </summary>
        private NoticeInfo[] m_NoticeInfos = null;

        /// <summary>
        /// 返回按钮
        /// </summary>
        [SerializeField]
        private Button m_ReturnButton = null;

        /// <summary>
        /// Scroll view that renders m_NoticeInfos; it stays hidden until a non-empty list arrives,
        /// and it receives this form through InitProperties on every open.
        /// </summary>
        [Header("消息循环滚动区")]
        [SerializeField]
        private NoticeScrollView m_NoticeScrollView = null;

        /// <summary>
        /// 存储创建的 NoticeItem 对象
        /// </summary>
        private NoticeItem[] m_NoticeItems = null;

        /// <summary>
        /// Counter passed by reference to RefreshCircularScrollViewCellCount every frame; it is
        /// reset to zero on each open, before the new list is requested.
        /// </summary>
        private int m_UpdateTimes = 0;

        /// <summary>
        /// The CS0649 warning (field never assigned) is silenced for the two detail texts because
        /// their values come only from serialized inspector references.
        /// </summary>
        [Space(5f)]
#pragma warning disable CS0649
        [SerializeField]
        [Tooltip("消息标题")]
        private Text m_DetailTitleText = null;

        [SerializeField]
        [Tooltip("消息内容")]
        private Text m_DetailContentText = null;
#pragma warning restore CS0649

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // The listener is added once in OnInit rather than in OnOpen, so reopening the form
            // does not stack duplicate click handlers.
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            FadeInAlpha(0.3f);

            // These subscriptions are paired with the Unsubscribe calls in OnClose; both must stay
            // in step or a closed form would keep reacting to responses.
            GameEntry.Event.Subscribe(GetNoticeListResponse.EventId, OnGetNoticeListResponse);
            GameEntry.Event.Subscribe(GetNoticeDetailResponse.EventId, OnGetNoticeDetailResponse);

            // State from a previous open is cleared and the scroll view hidden before the request
            // goes out, so an empty or failed response leaves a blank form.
            m_NoticeInfos = null;
            m_DetailTitleText.text = m_DetailContentText.text = null;

            m_NoticeScrollView.gameObject.SetActive(false);
            m_NoticeScrollView.InitProperties(this);
            m_UpdateTimes = 0;

            GetNoticeInfos();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Runs before the scroll view's own OnUpdate each frame, with the counter carried
            // across frames through the ref argument.
            RefreshCircularScrollViewCellCount<NoticeItem, NoticeInfo>(m_NoticeScrollView, ref m_UpdateTimes);
            m_NoticeScrollView.OnUpdate();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(GetNoticeListResponse.EventId, OnGetNoticeListResponse);
            GameEntry.Event.Unsubscribe(GetNoticeDetailResponse.EventId, OnGetNoticeDetailResponse);

            // m_NoticeItems is filled only once an item has been selected, so it can still be null
            // here; the loop condition covers that.
            for (int i = 0; m_NoticeItems != null && i < m_NoticeItems.Length; i++)
            {
                m_NoticeItems[i].Shutdown();
            }
            m_NoticeItems = null;
            m_NoticeInfos = null;
        }

        private void OnGetNoticeListResponse(object sender, GameEventArgs e)
        {
            GetNoticeListResponse getNoticeListResponse = e as GetNoticeListResponse;
            Debug.Log(string.Format("获取消息通知列表的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}. {4:HH:mm:ss}",
                getNoticeListResponse.status, getNoticeListResponse.tips, getNoticeListResponse.data,
                getNoticeListResponse.uploadTimes, DateTime.Now));

            if (getNoticeListResponse.data != null && getNoticeListResponse.data.Length > 0)
            {
                // Stable split: pinned entries (isTop 1) come first, then isTop 0, each keeping
                // server order; e.g. A(0), B(1), C(0), D(1) becomes B, D, A, C. Entries with any
                // other isTop value are left out.
                m_NoticeInfos = getNoticeListResponse.data.Where(info => info.isTop == 1).Concat(getNoticeListResponse.data.Where(info => info.isTop == 0)).ToArray();

            }
            else
            {
                m_NoticeInfos = null;
            }

            // Covers both a missing list and one where every entry was dropped by the isTop split.
            if (m_NoticeInfos == null || m_NoticeInfos.Length <= 0)
            {
                m_DetailTitleText.text = m_DetailContentText.text = null;
                m_NoticeScrollView.gameObject.SetActive(false);
                return;
            }

            m_NoticeScrollView.gameObject.SetActive(true);
            m_NoticeScrollView.Initialize(m_NoticeInfos, false);
        }
        
        private void OnGetNoticeDetailResponse(object sender, GameEventArgs e)
        {
            GetNoticeDetailResponse getNoticeDetailResponse = e as GetNoticeDetailResponse;
            Debug.Log(string.Format("获取消息通知详情信息的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}. {4:HH:mm:ss}",
                getNoticeDetailResponse.status, getNoticeDetailResponse.tips, getNoticeDetailResponse.data,
                getNoticeDetailResponse.uploadTimes, DateTime.Now));

            NoticeInfo noticeInfo = getNoticeDetailResponse.data;

            // A detail without an id cannot be matched to an item, so it is ignored.
            if (string.IsNullOrEmpty(noticeInfo.noticeId))
            {
                return;
            }

            // Matching uses the array cached by the last UpdateNoticeItemsButtonImage call; -1
            // means nothing is cached or no item shows this id, and the response is then dropped.
            int index = m_NoticeItems == null || m_NoticeItems.Length <= 0 ? -1 :
                Array.FindIndex(m_NoticeItems, noticeItem => noticeItem.NoticeInfo.noticeId == noticeInfo.noticeId);
            if (index >= 0)
            {
                // Re-initializing swaps the fresh NoticeInfo from the server into that row.
                m_NoticeItems[index].Initialize(noticeInfo, this);
            }
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// The body is staged with AddRequestBody before AddWebRequest queues the request, the same
        /// order UpdateMessageDetailStatus uses.
        /// </summary>
        private void GetNoticeInfos()
        {
            GameEntry.Http.AddRequestBody("{\"condition\":{}}");

            GetNoticeListRequest request = GetNoticeListRequest.Create(1, new DateTime(2023, 1, 1), DateTime.Now);
            GameEntry.Http.AddWebRequest(request);
        }

        /// <summary>
        /// Re-reads the NoticeItem components under the scroll view (GetComponentsInChildren skips
        /// inactive objects by default) and caches them in m_NoticeItems for the detail handler. It
        /// then highlights the item whose id matches and clears the colour on every other active
        /// item.
        /// </summary>
        public void UpdateNoticeItemsButtonImage(string noticeId)
        {
            m_NoticeItems = m_NoticeScrollView.GetComponentsInChildren<NoticeItem>();
            for (int i = 0; m_NoticeItems != null && i < m_NoticeItems.Length; i++)
            {
                if (m_NoticeItems[i].gameObject.activeSelf)
                {
                    string id = m_NoticeItems[i].NoticeInfo.noticeId;

                    // Rows without an id are left untouched, neither highlighted nor cleared.
                    if (string.IsNullOrEmpty(id))
                    {
                        continue;
                    }

                    // 当消息按钮被点击后读取具体的数据
                    if (noticeId == id)
                    {
                        m_NoticeItems[i].NoticeButtonImage.color = new Color(0.5137f, 0.9098f, 0.8431f);

                        NoticeInfo noticeInfo = m_NoticeItems[i].NoticeInfo;
                        DateTime dateTime = DateTimeUtility.GetDateTime(noticeInfo.updateTime);

                        GetNoticeDetailTitleAndContent(noticeInfo, out var title, out var content);
                        // Rich text puts the update time on a second line under the title, smaller
                        // and semi-transparent, formatted as year.month.day.
                        m_DetailTitleText.text = string.Format("{0}\n<size=20><color=#FFFFFF99>{1:yyyy.MM.dd}</color></size>", title, dateTime);
                        m_DetailContentText.text = content;

                        // Each selection queues another detail request, including a repeated click
                        // on the same id.
                        UpdateMessageDetailStatus(noticeInfo.noticeId);
                    }
                    else
                    {
                        m_NoticeItems[i].NoticeButtonImage.color = Color.clear;
                    }
                }
            }
        }

        private void UpdateMessageDetailStatus(string noticeId)
        {
            // LitJson serializes the public fields, giving a body of the form
            // {"data":{"noticeId":"..."}}.
            MessageDetailBody body = new MessageDetailBody(noticeId); 
            string jsonString = JsonMapper.ToJson(body);
            GameEntry.Http.AddRequestBody(jsonString);

            GetNoticeDetailRequest request = GetNoticeDetailRequest.Create(noticeId);
            GameEntry.Http.AddWebRequest(request);
        }

        private void GetNoticeDetailTitleAndContent(NoticeInfo noticeInfo, out string title, out string content)
        {
            // Simplified Chinese and any language not listed fall through to the untagged title
            // and content fields.
            switch (GameEntry.Localization.Language)
            {
                case Language.Japanese:
                    title = noticeInfo.titleJa;
                    content = noticeInfo.contentJa;
                    break;
                case Language.Korean:
                    title = noticeInfo.titleKr;
                    content = noticeInfo.contentKr;
                    break;
                case Language.ChineseTraditional:
                    title = noticeInfo.titleTw;
                    content = noticeInfo.contentTw;
                    break;
                case Language.English:
                    title = noticeInfo.titleEn;
                    content = noticeInfo.contentEn;
                    break;
                case Language.Russian:
                    title = noticeInfo.titleRu;
                    content = noticeInfo.contentRu;
                    break;
                default:
                    title = noticeInfo.title;
                    content = noticeInfo.content;
                    break;
            }
        }

        /// <summary>
        /// Wrapper whose only role is to nest the id under a data key in the serialized request
        /// body.
        /// </summary>
        private struct MessageDetailBody
        {
            public MessageDetailBodyData data;

            public MessageDetailBody(string noticeId)
            {
                this.data = new MessageDetailBodyData(noticeId);
            }
        }

        private struct MessageDetailBodyData
        {
            public string noticeId;

            public MessageDetailBodyData(string noticeId)
            {
                this.noticeId = noticeId;
            }
        }
    }
}
