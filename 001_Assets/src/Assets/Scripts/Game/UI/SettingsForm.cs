/*
 * Drives a settings window of five tabbed panels (video, control, system, firmware, console),
 * switched by a numeric index. Button handlers are wired once in OnInit. Each open fades the form
 * in, selects the video tab and initialises every panel, and each close shuts all five panels
 * down. Every frame, OnUpdate refreshes the child background rects and enables device shutdown
 * only for a linked plane that is disarmed or locked. It also forwards the update to the active
 * panels, shows the firmware tab outside ProcedureDrivingAR, and shows the console tab only in
 * developer mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class SettingsForm : UGuiForm
    {
        [SerializeField] private Button m_BackgroundButton = null;
        [SerializeField] private Button m_CloseButton = null;
        [SerializeField] private Button m_DeviceShutDownButton = null;

        [SerializeField, Header("面板按钮")] private Button m_VideoButton = null;
        [SerializeField] private Button m_ControlButton = null;
        [SerializeField] private Button m_SystemButton = null;
        [SerializeField] private Button m_FirmwareButton = null;
        [SerializeField] private Button m_ConsoleButton = null;
        [SerializeField, Space(3)] private Sprite m_DefaultSprite = null;
        [SerializeField] private Sprite m_SelectedSprite = null;

        [SerializeField, Header("面板功能")] private VideoPanel m_VideoPanel = null;
        [SerializeField] private ControlPanel m_ControlPanel = null;
        [SerializeField] private SystemPanel m_SystemPanel = null;
        [SerializeField] private FirmwarePanel m_FirmwarePanel = null;
        [SerializeField] private ConsolePanel m_ConsolePanel = null;

        /// <summary>
        /// Background rects of the child panels, refreshed every frame against the background
        /// button's transform.
        /// </summary>
        [SerializeField, Header("子物体的背景")] private RectTransform[] m_ChildPanelBackgroundRect = null;

        /// <summary>
        /// Counter reset in OnInit and passed by ref each frame, so
        /// RefreshChildBackgroundRectTransform can carry its value across frames.
        /// </summary>
        private int m_RefreshTimes;

        /// <summary>
        /// Looked up on every access, so it follows the current link and can be null.
        /// </summary>
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        #region 生命周期函数

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Wiring the buttons here rather than in OnOpen keeps one set of handlers for the
            // form's lifetime.
            InitButtons();
            m_RefreshTimes = 0;
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            FadeInAlpha(0.3f);
            // Selects the video tab first and then initialises each panel, on every open.
            InitPanels();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            RefreshChildBackgroundRectTransform(m_ChildPanelBackgroundRect, m_BackgroundButton.transform,
                ref m_RefreshTimes);
            // Requires a linked plane whose status is Disarmed or Locked; any other status, or no
            // link, disables shutdown.
            m_DeviceShutDownButton.interactable = LinkedPlane != null &&
                                                  (LinkedPlane.DroneStatus == DroneStatus.Disarmed ||
                                                   LinkedPlane.DroneStatus == DroneStatus.Locked);
            // Each active panel gets its own update call; inactive panels are skipped.
            if (m_VideoPanel.gameObject.activeSelf)
            {
                m_VideoPanel.OnUpdateVideoPanel();
            }

            if (m_ControlPanel.gameObject.activeSelf)
            {
                m_ControlPanel.OnUpdateControlPanel();
            }

            if (m_SystemPanel.gameObject.activeSelf)
            {
                m_SystemPanel.OnUpdateSystemPanel();
            }

            if (m_FirmwarePanel.gameObject.activeSelf)
            {
                m_FirmwarePanel.OnUpdateFirmwarePanel();
            }

            if (m_ConsolePanel.gameObject.activeSelf)
            {
                m_ConsolePanel.OnUpdateConsolePanel();
            }

            // The firmware tab is hidden only while the current procedure is ProcedureDrivingAR;
            // with no procedure it stays visible.
            bool firmwareUpgrade = GameEntry.Procedure.CurrentProcedure == null || GameEntry.Procedure.CurrentProcedure is not ProcedureDrivingAR;
            // Comparing first means SetActive runs only when the wanted state changes.
            if (m_FirmwareButton.gameObject.activeSelf != firmwareUpgrade)
            {
                m_FirmwareButton.gameObject.SetActive(firmwareUpgrade);
            }
            
            bool developerMode = GameEntry.DroneMgr.DeveloperMode;
            if (m_ConsoleButton.gameObject.activeSelf != developerMode)
            {
                m_ConsoleButton.gameObject.SetActive(developerMode);
            }
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            // Releases the firmware panel on recycle, separately from the shutdown of all panels
            // on each close.
            m_FirmwarePanel.RecycleFirmwarePanel();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            // All five panels are shut down on every close, whichever tab was open.
            base.OnClose(isShutdown, userData);
            m_VideoPanel.ShutdownVideoPanel();
            m_ControlPanel.ShutdownControlPanel();
            m_SystemPanel.ShutdownSystemPanel();
            m_FirmwarePanel.ShutdownFirmwarePanel();
            m_ConsolePanel.ShutdownConsolePanel();
        }

        #endregion

        #region 初始化、显示和隐藏

        private void InitButtons()
        {
            m_BackgroundButton.onClick.RemoveAllListeners();
            // Clicking the background closes the form, just like the close button.
            m_BackgroundButton.onClick.AddListener(OnCloseButtonClickEvent);

            m_CloseButton.onClick.RemoveAllListeners();
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);

            m_DeviceShutDownButton.onClick.RemoveAllListeners();
            m_DeviceShutDownButton.onClick.AddListener(OnDeviceShutDownButtonClickEvent);

            m_VideoButton.onClick.RemoveAllListeners();
            m_VideoButton.onClick.AddListener(OnVideoButtonClickEvent);

            m_ControlButton.onClick.RemoveAllListeners();
            m_ControlButton.onClick.AddListener(OnControlButtonClickEvent);

            m_SystemButton.onClick.RemoveAllListeners();
            m_SystemButton.onClick.AddListener(OnSystemButtonClickEvent);

            m_FirmwareButton.onClick.RemoveAllListeners();
            m_FirmwareButton.onClick.AddListener(OnFirmwareButtonClickEvent);

            m_ConsoleButton.onClick.RemoveAllListeners();
            m_ConsoleButton.onClick.AddListener(OnConsoleButtonClickEvent);
        }

        private void InitPanels()
        {
            OnVideoButtonClickEvent();
            // The video panel receives a callback that closes this form.
            m_VideoPanel.InitVideoPanel(() => Close(true, 0.3f));
            m_ControlPanel.InitControlPanel();
            m_SystemPanel.InitSystemPanel(this);
            m_FirmwarePanel.InitFirmwarePanel(this);
            m_ConsolePanel.InitConsolePanel();
        }

        /// <summary>
        /// Indices are 1 video, 2 control, 3 system, 4 firmware and 5 console; any other value
        /// hides all five.
        /// </summary>
        private void ShowOrHidePanel(byte activePanelIndex)
        {
            m_VideoPanel.gameObject.SetActive(activePanelIndex == 1);
            m_ControlPanel.gameObject.SetActive(activePanelIndex == 2);
            m_SystemPanel.gameObject.SetActive(activePanelIndex == 3);
            m_FirmwarePanel.gameObject.SetActive(activePanelIndex == 4);
            m_ConsolePanel.gameObject.SetActive(activePanelIndex == 5);
        }

        /// <summary>
        /// Uses the same index scheme as ShowOrHidePanel; overrideSprite changes the look without
        /// replacing each button's own sprite.
        /// </summary>
        private void UpdateButtonsImageColor(byte buttonClickedIndex)
        {
            m_VideoButton.image.overrideSprite = buttonClickedIndex == 1 ? m_SelectedSprite : m_DefaultSprite;
            m_ControlButton.image.overrideSprite = buttonClickedIndex == 2 ? m_SelectedSprite : m_DefaultSprite;
            m_SystemButton.image.overrideSprite = buttonClickedIndex == 3 ? m_SelectedSprite : m_DefaultSprite;
            m_FirmwareButton.image.overrideSprite = buttonClickedIndex == 4 ? m_SelectedSprite : m_DefaultSprite;
            m_ConsoleButton.image.overrideSprite = buttonClickedIndex == 5 ? m_SelectedSprite : m_DefaultSprite;
        }

        #endregion

        #region 按钮相应事件

        private void OnCloseButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        private void OnDeviceShutDownButtonClickEvent()
        {
            // Mode 2 dialog with localized title, message and button texts; nothing is sent unless
            // confirm is pressed.
            GameEntry.UI.OpenDialog(new DialogParams
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("12017"),
                Message = GameEntry.Localization.GetString("12018"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = delegate(object userData)
                {
                    // Checked again at confirm time, because LinkedPlane is re-read on access and
                    // may be null by then.
                    if (LinkedPlane == null)
                    {
                        return;
                    }

                    ushort planeID = LinkedPlane.PlaneID;
                    // Builds the shutdown/reboot command for the linked plane's ID and sends it
                    // over that plane's TCP link.
                    var packet = CommunicationMgr.MavLink.Plane_Cmd_SHUTDOWN_REBOOT(1, planeID);
                    LinkedPlane.TCP_SendML(packet, true);
                }
            });
        }

        private void OnVideoButtonClickEvent()
        {
            ShowOrHidePanel(1);
            UpdateButtonsImageColor(1);
        }

        private void OnControlButtonClickEvent()
        {
            ShowOrHidePanel(2);
            UpdateButtonsImageColor(2);
        }

        private void OnSystemButtonClickEvent()
        {
            ShowOrHidePanel(3);
            UpdateButtonsImageColor(3);
        }

        private void OnFirmwareButtonClickEvent()
        {
            ShowOrHidePanel(4);
            UpdateButtonsImageColor(4);
            // Refreshes the version only after the firmware tab is shown.
            m_FirmwarePanel.RefreshSystemVersion();
        }

        private void OnConsoleButtonClickEvent()
        {
            ShowOrHidePanel(5);
            UpdateButtonsImageColor(5);
            // Refreshes the console content only after its tab is shown.
            m_ConsolePanel.RefreshConsolePanel();
        }

        #endregion
    }
}
