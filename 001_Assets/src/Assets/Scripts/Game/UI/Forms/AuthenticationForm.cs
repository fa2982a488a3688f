/*
 * Shows a two-panel form in which exactly one of the regulations panel and the guidance panel is
 * visible at a time. Button listeners are wired once at init, and each open resets the view to the
 * regulations panel. The guidance and return buttons then switch between the two panels through
 * ShowOrHidePanels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class AuthenticationForm : UGuiForm
    {
        #region 法律法规面板

        [Header("法律法规面板")]
        [SerializeField] private RectTransform m_RegulationsPanel;
        [SerializeField] private Button m_CloseButton;
        [SerializeField, Tooltip("认证指引按钮")] private Button m_GuidanceButton;

        #endregion


        #region 认证指引面板

        [Header("认证指引面板")]
        [SerializeField] private RectTransform m_GuidancePanel;
        [SerializeField, Tooltip("返回法律法规面板按钮")] private Button m_ReturnButton;
        [SerializeField] private Button m_iOSAppDownloadButton;
        [SerializeField] private Button m_AndroidAppDownloadButton;
        [SerializeField, Tooltip("校验实名状态按钮")] private Button m_VerifyStatusButton;

        #endregion


        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Listeners are added at init, not on open, so reopening the form does not stack extra
            // handlers that would fire several times per click.
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Resetting on every open means a form closed while the guidance panel was showing
            // still reopens on the regulations panel.
            ShowOrHidePanels(true);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
        }

        // 初始化按钮事件
        private void ButtonsAddListener()
        {
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
            m_GuidanceButton.onClick.AddListener(OnGuidanceButtonClickEvent);
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_iOSAppDownloadButton.onClick.AddListener(OniOSAppDownloadButtonClickEvent);
            m_AndroidAppDownloadButton.onClick.AddListener(OnAndroidAppDownloadButtonClickEvent);
            m_VerifyStatusButton.onClick.AddListener(OnVerifyStatusButtonClickEvent);
        }

        // 界面关闭按钮被点击
        private void OnCloseButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        // 认证指引按钮被点击
        private void OnGuidanceButtonClickEvent()
        {
            ShowOrHidePanels(false);
        }

        // 返回按钮被点击
        private void OnReturnButtonClickEvent()
        {
            ShowOrHidePanels(true);
        }

        // iOS下载按钮被点击
        private void OniOSAppDownloadButtonClickEvent()
        {
        }

        // Android下载按钮被点击
        private void OnAndroidAppDownloadButtonClickEvent()
        {
        }

        // 校验实名状态按钮被点击
        private void OnVerifyStatusButtonClickEvent()
        {
        }

        // 控制两个面板的显示隐藏
        private void ShowOrHidePanels(bool regulationsPanelActive)
        {
            // Both panels are driven from one flag, so exactly one is active: true shows the
            // regulations panel and hides the guidance panel, and false does the reverse.
            m_RegulationsPanel.gameObject.SetActive(regulationsPanelActive);
            m_GuidancePanel.gameObject.SetActive(!regulationsPanelActive);
        }
    }
}
