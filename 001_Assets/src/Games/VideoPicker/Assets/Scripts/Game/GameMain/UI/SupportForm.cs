/*
 * Drives a support screen whose buttons open external web pages, show a timed tip, or close the
 * form. Opening the form fades it in, rebinds every button listener and hides the embedded
 * feedback panel. While that panel is active, each frame forwards an update to it, and closing the
 * form shuts the panel down.
 */
using DG.Tweening;
using GameFramework.Resource;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class SupportForm : UGuiForm
    {
        [SerializeField]
        private Button m_ReturnButton = null;
        [Space(5)]
        [SerializeField]
        private Button m_IntroduceButton = null;
        [SerializeField]
        private Button m_FeedbackButton = null;
        [SerializeField]
        private Button m_ServiceButton = null;
        [SerializeField]
        private Button m_ProductSupportButton = null;
        [Header("问题反馈")]
        [SerializeField]
        private FeedbackPanel m_FeedbackPanel = null;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            FadeInAlpha(0.3f);
            // Runs on every open, so InitButtons must clear old listeners before adding new ones.
            InitButtons();
            // Forces the panel hidden on each open, so a reused form instance starts without it;
            // the hidden path skips Initialized.
            ShowOrHideFeedbackPanel(false);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Ticks the panel only while its GameObject is active, so a hidden panel receives no
            // per-frame updates.
            if (m_FeedbackPanel.gameObject.activeSelf)
            {
                m_FeedbackPanel.OnUpdate();
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Shutdown is called whether or not the panel was shown during this opening.
            m_FeedbackPanel.Shutdown();
        }

        private void InitButtons()
        {
            // Clearing before adding keeps exactly one handler per button; without it, each reopen
            // of the same instance would add another copy and a click would fire the handler
            // repeatedly.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_IntroduceButton.onClick.RemoveAllListeners();
            m_IntroduceButton.onClick.AddListener(OnIntroduceButtonClickEvent);
            m_FeedbackButton.onClick.RemoveAllListeners();
            m_FeedbackButton.onClick.AddListener(OnFeedbackButtonClickEvent);
            m_ServiceButton.onClick.RemoveAllListeners();
            m_ServiceButton.onClick.AddListener(OnServiceButtonClickEvent);
            m_ProductSupportButton.onClick.RemoveAllListeners();
            m_ProductSupportButton.onClick.AddListener(OnProductSupportButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            // Uses the same 0.3 value that OnOpen passes to FadeInAlpha.
            Close(true, 0.3f);
        }

        private void OnIntroduceButtonClickEvent()
        {
            string url;

            // Picks a guide page for the current localization language; any language without its
            // own case falls back to the Simplified Chinese page.
            switch (GameEntry.Localization.Language)
            {
                case GameFramework.Localization.Language.ChineseSimplified:
                    url = "https://docs.vendor.example/manual/guide-a";
                    break;
                case GameFramework.Localization.Language.ChineseTraditional:
                    url = "https://docs.vendor.example/manual/guide-b";
                    break;
                case GameFramework.Localization.Language.English:
                    url = "https://docs.vendor.example/manual/guide-c";
                    break;
                case GameFramework.Localization.Language.Slovak:
                    url = "https://docs.vendor.example/manual/guide-d";
                    break;
                case GameFramework.Localization.Language.Japanese:
                    url = "https://docs.vendor.example/manual/guide-e";
                    break;
                case GameFramework.Localization.Language.Korean:
                    url = "https://docs.vendor.example/manual/guide-f";
                    break;
                default:
                    url = "https://docs.vendor.example/manual/guide-a";
                    break;
            }

            URLUtility.OpenURL(url);
        }

        /// <summary>
        /// 反馈问题按钮监听事件
        /// </summary>
        private void OnFeedbackButtonClickEvent()
        {
            // Captures the click time as the reference for the tip's finish check, using
            // wall-clock time rather than frame time.
            var timer = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("20055"), () =>
            {
                // The tip is reported finished once 2.5 seconds have passed since the click; for a
                // click at time t, this returns false at t+2.4s and true from t+2.5s on.
                return (DateTime.Now - timer).TotalSeconds >= 2.5f;
            }, TipItem.TipsLevel.Success);
        }

        private void OnServiceButtonClickEvent()
        {
            URLUtility.OpenURL("https://www.vendor.example/contact.html");
        }

        /// <summary>
        /// 产品支持按钮监听事件
        /// </summary>
        private void OnProductSupportButtonClickEvent()
        {
            URLUtility.OpenURL("https://www.vendor.example/service_support/");
        }


        /// <summary>
        /// 显示或隐藏户问题反馈
        /// </summary>
        private void ShowOrHideFeedbackPanel(bool active)
        {
            // Toggles visibility first and calls Initialized only when showing, so hiding never
            // reinitializes the panel.
            m_FeedbackPanel.gameObject.SetActive(active);

            if (active)
            {
                m_FeedbackPanel.Initialized();
            }
        }
    }
}
