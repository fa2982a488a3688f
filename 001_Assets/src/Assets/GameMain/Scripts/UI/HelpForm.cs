/*
 * Builds and manages a help form that lists video entries for the current language and plays a
 * chosen one in a preview panel. Opening the form hides the preview and fills the list from the
 * URL set whose language matches. Entries under m_Parent are reused, cloned from the prefab when
 * there are too few, or hidden when there are too many. Clicking an entry shows the preview with
 * its URL. Every frame, each entry is told whether the preview is visible. Closing shuts down the
 * preview and every entry.
 */
using GameFramework;
using GameFramework.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

namespace GameMain
{
    /// <summary>
    /// 新手指引窗体类。
    /// </summary>
    public class HelpForm : UGuiForm
    {
        #region 面板1——目录面板

        [SerializeField] private Button m_ReturnButton = null;

        [Header("新手指引信息")]
        [SerializeField]
        private HelpVideoInfo[] m_HelpVideoInfos = null;
        [SerializeField] private RectTransform m_Parent = null;
        [SerializeField] private HelpItem m_HelpItemPrefab = null;
        /// <summary>
        /// Collected from m_Parent's children, including inactive ones. It is set to null on close
        /// and collected again on the next open.
        /// </summary>
        private HelpItem[] m_HelpItems = null;

        #endregion

        #region 面板2——预览面板
        [Header("预览面板")]
        [SerializeField] private PreviewPanel m_PreviewPanel = null;
        #endregion

        #region UniformFormLogic接口实现
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            m_ReturnButton.onClick.AddListener(() => { Close(true, 0.3f); });
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            FadeInAlpha(0.3f);
            // The preview starts hidden on each open. Items learn its state only through OnUpdate.
            m_PreviewPanel.gameObject.SetActive(false);
            ShowOrHideHelpItems();
        }


        /// <summary>
        /// 界面逻辑轮询。
        /// </summary>
        /// <param name="elapseSeconds">逻辑流逝时间，以秒为单位。</param>
        /// <param name="realElapseSeconds">真实流逝时间，以秒为单位。</param>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // This is read once per frame and passed to every item, so items follow the preview's
            // visibility without holding a reference to it.
            bool showPanel = m_PreviewPanel.gameObject.activeSelf;
            for (int i = 0; m_HelpItems != null && i < m_HelpItems.Length; i++)
            {
                m_HelpItems[i].OnUpdate(showPanel);
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            m_PreviewPanel.Shutdown();

            for (int i = 0; m_HelpItems != null && i < m_HelpItems.Length; i++)
            {
                m_HelpItems[i].Shutdown();
            }
            // Dropping the cache makes the next open collect the children of m_Parent again,
            // including any clones made earlier.
            m_HelpItems = null;
        }

        #endregion

        [Serializable]
        private struct HelpVideoInfo
        {
            public Language Language;
            public string[] Urls;
        }

        private void OnBackgroundButtonClickEvent(string url)
        {
            // A null or empty URL only logs a warning, and the preview panel keeps its current
            // visibility.
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogWarning("新手指引视频网址不能为空值!");
                return;
            }

            m_PreviewPanel.gameObject.SetActive(true);
            string path = url;
            MediaPathType pathType = MediaPathType.AbsolutePathOrURL;

            // The URL is passed unchanged as an absolute path or URL and is scaled to fit the
            // panel.
            m_PreviewPanel.Initialize(0, path, pathType, ScaleMode.ScaleToFit);
        }
        private void ShowOrHideHelpItems()
        {
            Language language = GameEntry.Localization.Language;
            // Only the two Chinese variants and English keep their own videos. Any other language,
            // such as Japanese, falls back to English.
            Language tempLanguage =
                language is Language.ChineseSimplified
                    or Language.ChineseTraditional
                    or Language.English
                    ? language
                    : Language.English;
            int helpVideoInfoIndex;
            HelpVideoInfo helpVideoInfo;
            // When offline, the info is left at its default, so Urls is null and urlsLength is 0.
            // As a result, every existing item is hidden.
            if (!GameEntry.Http.NetworkReachable)
            {
                helpVideoInfoIndex = -1;
                helpVideoInfo = default;

                DateTime time = DateTime.Now;
                string tipsHelpForm = GameEntry.Localization.GetString("30124");
                // The tip gets a condition that becomes true once 2.5 seconds have passed since
                // the captured time.
                GameEntry.ShowMessageMgr.ShowTip(tipsHelpForm,
                    () => (DateTime.Now - time).TotalSeconds >= 2.5f);
            }
            else
            {
                if (m_HelpVideoInfos == null || m_HelpVideoInfos.Length == 0)
                {
                    helpVideoInfoIndex = -1;
                    helpVideoInfo = default;
                }
                else
                {
                    helpVideoInfoIndex = Array.FindIndex(m_HelpVideoInfos,
                        info => info.Language == tempLanguage);
                    // If no entry matches the language, the info stays at its default with no
                    // URLs.
                    helpVideoInfo = helpVideoInfoIndex != -1 ? m_HelpVideoInfos[helpVideoInfoIndex] : default;
                }
            }

            if (m_Parent)
            {
                m_HelpItems = m_Parent.GetComponentsInChildren<HelpItem>(true);
            }

            int helpItemsLength = m_HelpItems == null ? 0 : m_HelpItems.Length;
            int urlsLength = helpVideoInfo.Urls == null ? 0 : helpVideoInfo.Urls.Length;

            // For example, 3 items and 5 URLs take the show branch, while 5 items and 2 URLs take
            // the hide branch.
            if (helpItemsLength <= urlsLength)
            {
                ShowHelpItems(helpItemsLength, urlsLength, helpVideoInfo);
            }
            else
            {
                HideHelpItems(helpItemsLength, urlsLength, helpVideoInfo);
            }
        }

        private void ShowHelpItems(int helpItemsLength, int urlsLength, HelpVideoInfo helpVideoInfo)
        {
            for (int i = 0; i < urlsLength; i++)
            {
                if (i < helpItemsLength)
                {
                    m_HelpItems[i].gameObject.SetActive(true);
                    m_HelpItems[i].Initialize(helpVideoInfo.Urls[i]);
                    // Removing the handler before adding it keeps exactly one subscription when an
                    // item is reused across openings.
                    m_HelpItems[i].BackgroundButtonClickEvent -= OnBackgroundButtonClickEvent;
                    m_HelpItems[i].BackgroundButtonClickEvent += OnBackgroundButtonClickEvent;
                }
                else
                {
                    // Clones are parented under m_Parent so the collection below finds them.
                    HelpItem helpItem = Instantiate(m_HelpItemPrefab, m_Parent);
                    helpItem.Initialize(helpVideoInfo.Urls[i]);
                    helpItem.BackgroundButtonClickEvent -= OnBackgroundButtonClickEvent;
                    helpItem.BackgroundButtonClickEvent += OnBackgroundButtonClickEvent;
                }
            }

            if (m_Parent)
            {
                // The cache is collected again so it includes the new clones. In the 3-item, 5-URL
                // case it ends with 5 items.
                m_HelpItems = m_Parent.GetComponentsInChildren<HelpItem>(true);
            }
        }

        private void HideHelpItems(int helpItemsLength, int urlsLength, HelpVideoInfo helpVideoInfo)
        {
            for (int i = 0; i < helpItemsLength; i++)
            {
                if (i < urlsLength)
                {
                    m_HelpItems[i].gameObject.SetActive(true);
                    m_HelpItems[i].Initialize(helpVideoInfo.Urls[i]);
                    m_HelpItems[i].BackgroundButtonClickEvent -= OnBackgroundButtonClickEvent;
                    m_HelpItems[i].BackgroundButtonClickEvent += OnBackgroundButtonClickEvent;
                }
                else
                {
                    // In the 5-item, 2-URL case, items 2 to 4 are hidden and shut down, but they
                    // stay under m_Parent for later reuse.
                    m_HelpItems[i].gameObject.SetActive(false);
                    m_HelpItems[i].Shutdown();
                }
            }
        }
    }
}
