/*
 * Runs a deregistration screen that shows the connected aircraft's SN, a set of reason toggles,
 * and a primary view with a deregister button and an App button. The App button switches to a
 * secondary view with download buttons, and Return goes back from there or closes the panel from
 * the primary view. Deregister opens a confirmation dialog driven by a numeric status. Confirm
 * raises ConfirmOperateDialogButtonClickEvent for whoever subscribed. Initialize and Shutdown
 * reset toggles, SN text, views, dialog and subscribers and hide the panel.
 * OpenDeregistrationPanel shows it, and OnUpdate refreshes the SN text each time it is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class DeregistrationPanel : MonoBehaviour
    {
        /// <summary>
        /// Parameterless, so subscribers learn only that Confirm was pressed, not which reason
        /// toggle is on.
        /// </summary>
        public delegate void ConfirmOperateDialogButtonClickDelegate();
        /// <summary>
        /// 注销登记弹窗确认按钮点击事件
        /// </summary>
        public event ConfirmOperateDialogButtonClickDelegate ConfirmOperateDialogButtonClickEvent;

        /// <summary>
        /// 注销登记面板内的返回按钮
        /// </summary>
        [SerializeField] private Button m_ReturnButton;
        /// <summary>
        /// 用于识别当前是否为二级面板（App下载面板），true为二级面板，false为主面板（注销主面板）
        /// </summary>
        private bool m_SecondaryPanel = false;
        /// <summary>
        /// Filled by OnUpdate and cleared to null by Initialize and Shutdown.
        /// </summary>
        [SerializeField] private Text m_SNCodeText;

        #region 勾选框
        [Header("勾选框")]
        /// <summary>
        /// 退出勾选框
        /// </summary>
        [SerializeField] private Toggle m_QuitToggle;
        /// <summary>
        /// 报废勾选框
        /// </summary>
        [SerializeField] private Toggle m_ScrapToggle;
        /// <summary>
        /// 所有权变更勾选框
        /// </summary>
        [SerializeField] private Toggle m_OwnershipToggle;
        /// <summary>
        /// 其他勾选框
        /// </summary>
        [SerializeField] private Toggle m_OtherToggle;
        #endregion

        #region 注销登记 UI
        [Header("注销登记")]
        /// <summary>
        /// 注销登记组操作组
        /// </summary>
        [SerializeField] private RectTransform m_OperateGroup;
        /// <summary>
        /// 注销登记按钮
        /// </summary>
        [SerializeField] private Button m_DeregistrationButton;
        /// <summary>
        /// 点击下载App按钮
        /// </summary>
        [SerializeField] private Button m_AppButton;
        #endregion

        #region App下载 UI
        [Header("App下载")]
        /// <summary>
        /// App下载组
        /// </summary>
        [SerializeField] private RectTransform m_AppDownloadGroup;
        /// <summary>
        /// iOS App下载按钮
        /// </summary>
        [SerializeField] private Button m_iOSAppDownloadButton;
        /// <summary>
        /// Android App下载按钮
        /// </summary>
        [SerializeField] private Button m_AndroidAppDownloadButton;
        #endregion

        #region 注销登记弹窗 UI
        [Header("注销登记弹窗")]
        [SerializeField] private RectTransform m_OperateDialog;
        /// <summary>
        /// 等待转动图标，默认状态应使其不可见
        /// </summary>
        [SerializeField] private Image m_OperateImage;
        /// <summary>
        /// 描述文本
        /// </summary>
        [SerializeField] private Text m_DescriptionText;
        /// <summary>
        /// 取消操作按钮
        /// </summary>
        [SerializeField] private Button m_CancelOperateDialogButton;
        /// <summary>
        /// 确认操作按钮
        /// </summary>
        [SerializeField] private Button m_ConfirmOperateDialogButton;
        #endregion

        /// <summary>
        /// Listeners are bound once here. Initialize does not rebind them, so no handlers are
        /// duplicated across open/close cycles.
        /// </summary>
        private void Awake()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_DeregistrationButton.onClick.AddListener(OnDeregistrationButtonClickEvent);
            m_AppButton.onClick.AddListener(OnAppButtonClickEvent);
            m_iOSAppDownloadButton.onClick.AddListener(OniOSAppDownloadButtonClickEvent);
            m_AndroidAppDownloadButton.onClick.AddListener(OnAndroidAppDownloadButtonClickEvent);
            m_CancelOperateDialogButton.onClick.AddListener(OnCancelOperateDialogButtonClickEvent);
            m_ConfirmOperateDialogButton.onClick.AddListener(OnConfirmOperateDialogButtonClickEvent);
        }

        /// <summary>
        /// 返回按钮点击事件
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            // Return acts on two levels: from the App download view it goes back to the primary
            // view; from the primary view it resets and closes the whole panel.
            if (m_SecondaryPanel)
            {
                ShowOrHideOperateGroup(false);
            }
            else
            {
                Shutdown();
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 注销登记按钮点击事件
        /// </summary>
        private void OnDeregistrationButtonClickEvent()
        {
            // Status 1 shows the dialog with the confirmation prompt and both Cancel and Confirm
            // buttons.
            ShowOrHideOperateDialog(1);
        }

        /// <summary>
        /// 点击下载App按钮点击事件
        /// </summary>
        private void OnAppButtonClickEvent()
        {
            // Passing true sets m_SecondaryPanel, which makes the next Return go back to the
            // primary view instead of closing.
            ShowOrHideOperateGroup(true);
        }

        /// <summary>
        /// iOS下载按钮点击事件
        /// </summary>
        private void OniOSAppDownloadButtonClickEvent()
        {
        }

        /// <summary>
        /// Android下载按钮点击事件
        /// </summary>
        private void OnAndroidAppDownloadButtonClickEvent()
        {
        }

        /// <summary>
        /// 取消操作按钮点击事件
        /// </summary>
        private void OnCancelOperateDialogButtonClickEvent()
        {
            // Status 0 hides the dialog and also restores the prompt text and button visibility,
            // so the next open starts from the confirmation state.
            ShowOrHideOperateDialog(0);
        }

        /// <summary>
        /// 确认操作按钮点击事件
        /// </summary>
        private void OnConfirmOperateDialogButtonClickEvent()
        {
            // With no subscriber, such as right after Initialize or Shutdown clears the event, the
            // click does nothing. This handler does not hide the dialog or change its status
            // itself.
            ConfirmOperateDialogButtonClickEvent?.Invoke();
        }

        /// <summary>
        /// Leaves the panel reset and hidden; OpenDeregistrationPanel is what shows it. Because the
        /// event is cleared here, anything that subscribes must do so after Initialize or its
        /// handler is dropped.
        /// </summary>
        public void Initialize()
        {
            // The first reason is selected by default and the other three are cleared, giving one
            // known starting choice.
            m_QuitToggle.isOn = true;//已退出
            m_ScrapToggle.isOn = m_OwnershipToggle.isOn = m_OtherToggle.isOn = false;
            m_SNCodeText.text = null;
            ShowOrHideOperateGroup(false);//不显示操作组
            ShowOrHideOperateDialog(0);//不显示操作弹窗
            ConfirmOperateDialogButtonClickEvent = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the linked aircraft's SN when one is connected and otherwise the SN kept from the
        /// last disconnected aircraft. Null or empty shows a prompt to connect. An SN of "A1"
        /// displays as "SN: A1".
        /// </summary>
        public void OnUpdate()
        {
            string sn = GameEntry.DroneMgr.LinkedPlane != null ? GameEntry.DroneMgr.LinkedPlane.SN : GameEntry.DroneMgr.DisconnectedPlaneSN;
            m_SNCodeText.text = string.IsNullOrEmpty(sn) ? "请连接飞机获取SN码" : "SN: " + sn;
        }

        /// <summary>
        /// Does the same reset as Initialize, including dropping every subscriber to the confirm
        /// event.
        /// </summary>
        public void Shutdown()
        {
            m_QuitToggle.isOn = true;
            m_ScrapToggle.isOn = m_OwnershipToggle.isOn = m_OtherToggle.isOn = false;
            m_SNCodeText.text = null;
            ShowOrHideOperateGroup(false);
            ShowOrHideOperateDialog(0);
            ConfirmOperateDialogButtonClickEvent = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 打开注销登记面板
        /// </summary>
        public void OpenDeregistrationPanel()
        {
            // Unlike Initialize, this does not reset the toggles or clear subscribers. It only
            // shows the panel in its primary view with the dialog hidden, so reason choices made
            // before closing by other means would persist.
            gameObject.SetActive(true);
            //操作弹窗
            ShowOrHideOperateGroup(false);
            ShowOrHideOperateDialog(0);
        }

        /// <summary>
        /// 根据面板的二级状态显示或隐藏操作组
        /// true：二级面板，显示App下载按钮；false：一级面板，显示注销登记按钮
        /// </summary>
        /// <param name="secondary"></param>
        private void ShowOrHideOperateGroup(bool secondary)
        {
            // This flag is the only state that decides what the Return button does.
            m_SecondaryPanel = secondary;
            // The operate group and the App download group are always shown exclusively: exactly
            // one is active after this call.
            m_OperateGroup.gameObject.SetActive(!secondary);
            m_AppDownloadGroup.gameObject.SetActive(secondary);
        }

        /// <summary>
        /// 根据面板的三级状态即注销登记弹窗操作按钮状态，显示或隐藏注销登记弹窗面板
        /// </summary>
        /// <param name="status">, 0 默认状态：隐藏所操作面板；1 可操作状态；2 注销登记中；3 注销登记成功；4 注销登记失败</param>
        private void ShowOrHideOperateDialog(byte status)
        {
            // Status 0 matches 1 except the dialog is hidden. Status 2 shows the spinner, hides
            // both buttons and raises the text to y = 40. Statuses 1, 3 and 4 keep y = 10 and show
            // both buttons. Any value above 4 falls to default and leaves the dialog unchanged.
            switch (status)
            {
                default:
                    break;
                case 0:
                    m_OperateDialog.gameObject.SetActive(false);
                    m_DescriptionText.rectTransform.anchoredPosition = new Vector2(0, 10);
                    m_DescriptionText.text = "是否注销登记";
                    bool starState0 = false;
                    m_OperateImage.gameObject.SetActive(starState0);
                    m_CancelOperateDialogButton.gameObject.SetActive(!starState0);
                    m_ConfirmOperateDialogButton.gameObject.SetActive(!starState0);
                    break;
                case 1:
                    m_OperateDialog.gameObject.SetActive(true);
                    m_DescriptionText.rectTransform.anchoredPosition = new Vector2(0, 10);
                    m_DescriptionText.text = "是否注销登记";
                    bool starState1 = false;
                    m_OperateImage.gameObject.SetActive(starState1);
                    m_CancelOperateDialogButton.gameObject.SetActive(!starState1);
                    m_ConfirmOperateDialogButton.gameObject.SetActive(!starState1);
                    break;
                case 2:
                    m_OperateDialog.gameObject.SetActive(true);
                    m_DescriptionText.rectTransform.anchoredPosition = new Vector2(0, 40);
                    m_DescriptionText.text = "正在注销登记中...";
                    bool starState2 = true;
                    m_OperateImage.gameObject.SetActive(starState2);
                    m_CancelOperateDialogButton.gameObject.SetActive(!starState2);
                    m_ConfirmOperateDialogButton.gameObject.SetActive(!starState2);
                    break;
                case 3:
                    m_OperateDialog.gameObject.SetActive(true);
                    m_DescriptionText.rectTransform.anchoredPosition = new Vector2(0, 10);
                    m_DescriptionText.text = "注销登记成功";
                    bool starState3 = false;
                    m_OperateImage.gameObject.SetActive(starState3);
                    m_CancelOperateDialogButton.gameObject.SetActive(!starState3);
                    m_ConfirmOperateDialogButton.gameObject.SetActive(!starState3);
                    break;
                case 4:
                    m_OperateDialog.gameObject.SetActive(true);
                    m_DescriptionText.rectTransform.anchoredPosition = new Vector2(0, 10);
                    m_DescriptionText.text = "注销登记失败";
                    bool starState4 = false;
                    m_OperateImage.gameObject.SetActive(starState4);
                    m_CancelOperateDialogButton.gameObject.SetActive(!starState4);
                    m_ConfirmOperateDialogButton.gameObject.SetActive(!starState4);
                    break;
            }
        }
    }
}
