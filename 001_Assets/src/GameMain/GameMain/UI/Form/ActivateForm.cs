/*
 * Drives a modal panel that activates or deactivates the linked aircraft's flight controller.
 * OnOpen reads the mode from userData, creates the ack listener and shows the idle state. The
 * operate button checks for a linked plane and for network time, then enters an in-progress state;
 * for activation it also sends the command through LinkedManager.PilotActive with a callback that
 * records success. OnUpdate polls RefreshPilotActivatePanel, which after three seconds turns the
 * recorded flag into a success or failure state and reports activation results to DroneMgr.
 * ShowOrHidePilotActivatePanel is the one place that maps each state to widget visibility, sprites
 * and text, and it also resets the timing fields.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.UI;
using CommunicationMgr;

namespace GameMain
{
    /// <summary>
    /// 飞机激活界面
    /// </summary>
    public class ActivateForm : UGuiForm
    {
        /// <summary>
        /// Payload passed as userData to OnOpen. Activate true selects the activation flow and
        /// false selects the deactivation flow.
        /// </summary>
        public class ActivatePilot
        {
            public bool Activate;

            public ActivatePilot(bool activate)
            {
                Activate = activate;
            }
        }

        /// <summary>
        /// The negative values are the pre-check states shown when the plane or network time is
        /// missing. 0 and 4 are the idle states the form opens in. The remaining values are the
        /// in-progress and outcome states of each flow.
        /// </summary>
        enum OperateStatus : sbyte
        {
            ConnectPilot = -2, // 连接飞控中...
            ConnectNetwork = -1, // 连接网络中...
            ActivatePilot = 0, // 激活飞控
            Activating = 1, // 激活中
            ActivateSuccess = 2, // 激活成功
            ActivateFailure = 3, // 激活失败
            DeactivatePilot = 4, // 取消激活
            Deactivating = 5, // 取消激活中
            DeactivateSuccess = 6, // 取消激活成功
            DeactivateFailure = 7, // 取消激活失败
        }

        /// <summary>
        /// Created in OnOpen and disposed in OnClose. It is handed to PilotActive so the
        /// acknowledgement reaches the activation callback, and it is keyed by the ack's cmd byte.
        /// </summary>
        private MavLinkKeyListener<byte, MAVLink.mavlink_plane_ack_extend_t> m_PlaneAckExtendListener = null;

        private ActivatePilot m_ActivateInfo;
        /// <summary>
        /// Plane IP captured when activation is sent, so the later status report uses this value
        /// rather than re-reading LinkedPlane after the wait.
        /// </summary>
        private string m_LinkedPlaneIp;

        [Header("Hula激活面板")]
        [SerializeField] private Button m_CloseButton = null;
        [SerializeField] private Text m_TitleText = null;

        [Space(5)]
        [SerializeField] private RectTransform m_OperateGroup = null;
        [SerializeField, Tooltip("飞机激活/取消激活图片")] private Image m_OperateImage = null;
        [SerializeField, Tooltip("绿色激活图标")] private Sprite m_ActivateSprite = null;
        [SerializeField, Tooltip("橙色激活图标")] private Sprite m_DeactivateSprite = null;
        [SerializeField] private Text m_DescriptionText = null;
        [Space(5)]
        [SerializeField, Tooltip("操作按钮")] private Button m_OperateButton = null;
        [SerializeField, Tooltip("确认图标")] private Sprite m_ConfirmSprite = null;
        [SerializeField, Tooltip("取消图标")] private Sprite m_CancelSprite = null;
        [SerializeField] private Text m_OperateButtonText = null;

        [Space(5)]
        [SerializeField, Tooltip("操作中")] private RectTransform m_RefreshGroup = null;
        [SerializeField] private Text m_RefreshText = null;

        [SerializeField, Tooltip("关闭飞机激活界面")] private Button m_ConfirmButton = null;

        // 开始操作Pilot的时间
        private bool m_StartOperatePilot = false;
        /// <summary>
        /// Network time read when the operate button is pressed. It is sent with the activation
        /// command and passed to RefreshActivateStatus, and it stays default when no network time
        /// is available.
        /// </summary>
        private DateTime m_StartActivateDateTime = default;

        // Pilot操作结果
        private bool m_PilotOperateSuccess = false;
        // Pilot操作开始时间
        private DateTime m_PilotOperateDateTime = default;

        /// <summary>
        /// Read fresh on every access. Null means no plane is linked, which the operate button
        /// treats as the ConnectPilot case.
        /// </summary>
        private LinkedPlane LinkedPlane { get { return GameEntry.DroneMgr.LinkedPlane; } }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
            m_OperateButton.onClick.AddListener(OnOperateButtonClickEvent);
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // A null userData defaults to activation. Callers must pass null or an ActivatePilot,
            // because m_ActivateInfo is read below without a null check.
            m_ActivateInfo = userData != null ? userData as ActivatePilot : new ActivatePilot(true);
            // The listener must exist before the operate button can pass it to PilotActive, and
            // OnClose disposes it, so each open pairs with one close.
            CreateOrDisposeAckListeners(true);

            m_LinkedPlaneIp = null;

            // Activation shows a localized title, while deactivation shows a fixed string.
            m_TitleText.text = m_ActivateInfo.Activate ? GameEntry.Localization.GetString("12246") : "取消激活";
            // Cleared here and in OnClose; the operate button sets it again before any command is
            // sent.
            m_StartActivateDateTime = default;

            OperateStatus status = m_ActivateInfo.Activate ? OperateStatus.ActivatePilot : OperateStatus.DeactivatePilot;
            // Entering an idle state also stops the timer and clears the success flag, so no
            // outcome from a previous open carries over.
            ShowOrHidePilotActivatePanel(status);
        }
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Polled every frame; it returns at once unless an operation is in progress.
            RefreshPilotActivatePanel();
        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            m_ActivateInfo = null;
            m_LinkedPlaneIp = null;
            // Releases the listener created in OnOpen.
            CreateOrDisposeAckListeners(false);

            m_StartActivateDateTime = default;
        }

        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                m_PlaneAckExtendListener = new(t => t.cmd, false, false);
            }
            else
            {
                m_PlaneAckExtendListener.Dispose();
                m_PlaneAckExtendListener = null;
            }
        }

        private void OnCloseButtonClickEvent()
        {
            // Unlike the confirm button, closing through this button sets IgnoreActivatePilot on
            // DroneMgr before the 0.3 s close.
            GameEntry.DroneMgr.IgnoreActivatePilot = true;
            Close(true, 0.3f);
        }

        private void OnOperateButtonClickEvent()
        {
            // Checks run in order. No linked plane gives ConnectPilot, no network time gives
            // ConnectNetwork, and only then does the chosen flow start. Both pre-check states keep
            // the operate button visible so the user can retry.
            LinkedPlane linkedPlane = LinkedPlane;
            if (linkedPlane == null)
            {
                ShowOrHidePilotActivatePanel(OperateStatus.ConnectPilot);
            }
            else
            {
                m_StartActivateDateTime = GameEntry.Http.NetworkDateTime;
                // A default NetworkDateTime is treated as network time not being available, so no
                // command is sent.
                if (m_StartActivateDateTime == default)
                {
                    ShowOrHidePilotActivatePanel(OperateStatus.ConnectNetwork);
                }
                else
                {
                    if (m_ActivateInfo.Activate)
                    {
                        // Entering Activating starts the three-second timer before the command is
                        // sent. It does not clear m_PilotOperateSuccess; it relies on every state
                        // that shows the operate button having cleared it already.
                        ShowOrHidePilotActivatePanel(OperateStatus.Activating);
                        // The mode byte is 2 in developer mode and 1 otherwise.
                        byte activateMode = GameEntry.DroneMgr.DeveloperMode ? (byte)2 : (byte)1;
                        m_LinkedPlaneIp = linkedPlane.IPAddressString;
                        // The callback only records the outcome: a result of 0 gives false, and 1
                        // or higher gives true (for example, 2 counts as success).
                        // RefreshPilotActivatePanel updates the panel later, so the result shown
                        // is whatever the flag holds when the three seconds end.
                        GameEntry.DroneMgr.LinkedManager.PilotActive(m_StartActivateDateTime, activateMode, m_PlaneAckExtendListener, t =>
                        {
                            // 飞机激活结果 successed 飞控验证成功
                            m_PilotOperateSuccess = t.result >= 1;
                            Debug.Log(string.Format("飞机激活结果: {0} {1:HH:mm:ss:fff}", t.result, DateTime.Now));
                        });
                    }
                    else
                    {
                        ShowOrHidePilotActivatePanel(OperateStatus.Deactivating);
                    }
                }
            }
        }

        private void OnConfirmButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// Every case writes the same set of widgets and timing fields, so each state fully
        /// replaces the previous one; keep this true when adding a state. Idle, pre-check and
        /// failure states show the operate group and button. In-progress states show only the
        /// refresh group. Success states show the operate group with the confirm button.
        /// </summary>
        private void ShowOrHidePilotActivatePanel(OperateStatus status)
        {
            switch (status)
            {
                case OperateStatus.ConnectPilot:
                    // Idle, pre-check and failure states stop the timer and clear the success
                    // flag, so the next attempt starts from failure.
                    m_StartOperatePilot = m_PilotOperateSuccess = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_ActivateSprite;
                    m_DescriptionText.text = GameEntry.Localization.GetString("90019");

                    m_OperateButton.gameObject.SetActive(true);
                    m_OperateButton.image.overrideSprite = m_ConfirmSprite;
                    m_OperateButtonText.text = GameEntry.Localization.GetString("12247");

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = GameEntry.Localization.GetString("12254");

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.ConnectNetwork:
                    m_StartOperatePilot = m_PilotOperateSuccess = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_ActivateSprite;
                    m_DescriptionText.text = GameEntry.Localization.GetString("12253");

                    m_OperateButton.gameObject.SetActive(true);
                    m_OperateButton.image.overrideSprite = m_ConfirmSprite;
                    m_OperateButtonText.text = GameEntry.Localization.GetString("12247");

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = GameEntry.Localization.GetString("12254");

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.ActivatePilot:
                    m_StartOperatePilot = m_PilotOperateSuccess = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_ActivateSprite;
                    m_DescriptionText.text = GameEntry.Localization.GetString("12250");

                    m_OperateButton.gameObject.SetActive(true);
                    m_OperateButton.image.overrideSprite = m_ConfirmSprite;
                    m_OperateButtonText.text = GameEntry.Localization.GetString("12247");

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = GameEntry.Localization.GetString("12254");

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.Activating:
                    // Starts the three-second window that RefreshPilotActivatePanel checks,
                    // measured in local time.
                    m_StartOperatePilot = true;
                    m_PilotOperateDateTime = DateTime.Now;

                    m_OperateGroup.gameObject.SetActive(false);
                    m_OperateImage.overrideSprite = m_ActivateSprite;
                    m_DescriptionText.text = GameEntry.Localization.GetString("12250");

                    m_OperateButton.gameObject.SetActive(false);
                    m_OperateButton.image.overrideSprite = m_ConfirmSprite;
                    m_OperateButtonText.text = GameEntry.Localization.GetString("12247");

                    m_RefreshGroup.gameObject.SetActive(true);
                    m_RefreshText.text = GameEntry.Localization.GetString("12254");

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.ActivateSuccess:
                    // The success flag is left as is here, because RefreshPilotActivatePanel reads
                    // it again right after this call to report the result.
                    m_StartOperatePilot = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_ActivateSprite;
                    m_DescriptionText.text = GameEntry.Localization.GetString("12251");

                    m_OperateButton.gameObject.SetActive(false);
                    m_OperateButton.image.overrideSprite = m_ConfirmSprite;
                    m_OperateButtonText.text = GameEntry.Localization.GetString("12247");

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = GameEntry.Localization.GetString("12254");

                    m_ConfirmButton.gameObject.SetActive(true);
                    break;

                case OperateStatus.ActivateFailure:
                    m_StartOperatePilot = m_PilotOperateSuccess = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_ActivateSprite;
                    m_DescriptionText.text = GameEntry.Localization.GetString("12252");

                    m_OperateButton.gameObject.SetActive(true);
                    m_OperateButton.image.overrideSprite = m_ConfirmSprite;
                    m_OperateButtonText.text = GameEntry.Localization.GetString("12247");

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = GameEntry.Localization.GetString("12254");

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.DeactivatePilot:
                    m_StartOperatePilot = m_PilotOperateSuccess = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    // Deactivation states use the deactivate and cancel sprites and fixed strings
                    // instead of localized keys.
                    m_OperateImage.overrideSprite = m_DeactivateSprite;
                    m_DescriptionText.text = "取消激活，Hula将禁止起飞";

                    m_OperateButton.gameObject.SetActive(true);
                    m_OperateButton.image.overrideSprite = m_CancelSprite;
                    m_OperateButtonText.text = "取消激活";

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = "取消激活中...";

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.Deactivating:
                    m_StartOperatePilot = true;
                    m_PilotOperateDateTime = DateTime.Now;

                    m_OperateGroup.gameObject.SetActive(false);
                    m_OperateImage.overrideSprite = m_DeactivateSprite;
                    m_DescriptionText.text = "取消激活，Hula将禁止起飞";

                    m_OperateButton.gameObject.SetActive(false);
                    m_OperateButton.image.overrideSprite = m_CancelSprite;
                    m_OperateButtonText.text = "取消激活";

                    m_RefreshGroup.gameObject.SetActive(true);
                    m_RefreshText.text = "取消激活中...";

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;

                case OperateStatus.DeactivateSuccess:
                    m_StartOperatePilot = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_DeactivateSprite;
                    m_DescriptionText.text = "Hula取消激活完成";

                    m_OperateButton.gameObject.SetActive(false);
                    m_OperateButton.image.overrideSprite = m_CancelSprite;
                    m_OperateButtonText.text = "取消激活";

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = "取消激活中...";

                    m_ConfirmButton.gameObject.SetActive(true);
                    break;

                case OperateStatus.DeactivateFailure:
                    m_StartOperatePilot = m_PilotOperateSuccess = false;
                    m_PilotOperateDateTime = default;

                    m_OperateGroup.gameObject.SetActive(true);
                    m_OperateImage.overrideSprite = m_DeactivateSprite;
                    m_DescriptionText.text = "Hula取消激活失败，请重试";

                    m_OperateButton.gameObject.SetActive(true);
                    m_OperateButton.image.overrideSprite = m_CancelSprite;
                    m_OperateButtonText.text = "取消激活";

                    m_RefreshGroup.gameObject.SetActive(false);
                    m_RefreshText.text = "取消激活中...";

                    m_ConfirmButton.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Resolves an in-progress operation once, three seconds after it started. For example,
        /// with a start at 0 s, a frame at 2.95 s returns without change, and the first frame at or
        /// after 3.0 s picks the outcome.
        /// </summary>
        private void RefreshPilotActivatePanel()
        {
            if (!m_StartOperatePilot)
            {
                return;
            }

            // 延时3秒判断
            if ((DateTime.Now - m_PilotOperateDateTime).TotalSeconds >= 3)
            {
                // Cleared before changing state, so later frames return early and the outcome is
                // applied and reported only once.
                m_StartOperatePilot = false;

                // The mode and the flag choose one of four outcomes: activate with true gives
                // ActivateSuccess, activate with false gives ActivateFailure, and deactivation
                // maps the same way to DeactivateSuccess or DeactivateFailure.
                OperateStatus status = m_ActivateInfo.Activate ? (m_PilotOperateSuccess ? OperateStatus.ActivateSuccess : OperateStatus.ActivateFailure) : (m_PilotOperateSuccess ? OperateStatus.DeactivateSuccess : OperateStatus.DeactivateFailure);

                ShowOrHidePilotActivatePanel(status);

                if (m_ActivateInfo.Activate)
                {
                    // Only activation is reported, using the IP and network time captured at
                    // click. This runs after the state change, and for ActivateSuccess that change
                    // leaves the flag true.
                    GameEntry.DroneMgr.RefreshActivateStatus(m_LinkedPlaneIp, m_PilotOperateSuccess, m_StartActivateDateTime);
                }
            }
        }
    }
}
