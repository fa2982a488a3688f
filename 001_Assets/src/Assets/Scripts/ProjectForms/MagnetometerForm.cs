/*
 * Runs a magnetometer calibration dialog for one device, which is passed in when the form opens.
 * The calibrate button sends an enter command and moves a small state machine to Horizontal. Every
 * frame, OnUpdate redraws the image, button and tip text from the current state. It then polls
 * DroneManager for the latest status text id and content; when the content is new and the id is in
 * ValidId, UpdateTips shows a timed tip and may change the state. Closing while calibrating sends
 * an exit command, and starting and closing both reset the manager's stored status for these ids.
 */
using System;
using DG.Tweening;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;
using static CommunicationMgr.MavLink;

namespace GameMain
{
    public class MagnetometerForm : UGuiForm
    {
        /// <summary>
        /// Device being calibrated, taken from userData in OnOpen. It is null when userData is not
        /// a NetDevice; then calibration cannot start and status polling stops.
        /// </summary>
        private NetDevice m_NetDevice;
        private MagnetometerStatus m_MagnetometerStatus;

        [SerializeField] private Button m_CloseButton;
        [SerializeField, Header("磁力计校准")] private Button m_CalibrateButton;
        [SerializeField] private Text m_CalibrateButtonText;
        /// <summary>
        /// True from the moment the enter command is sent until a terminal status arrives. OnClose
        /// reads it to decide whether an exit command is needed.
        /// </summary>
        private bool m_Calibrating;
        [SerializeField, Tooltip("示例图")] private Image m_ExampleImage;
        [SerializeField, Tooltip("水平校准图")] private Sprite m_HorizontalSprite;
        [SerializeField, Tooltip("垂直校准图")] private Sprite m_VerticalSprite;
        [SerializeField, Tooltip("校准提示")] private Text m_TipsText;
        /// <summary>
        /// Last status content that was acted on. Comparing against it makes each new message
        /// trigger UpdateTips once instead of on every frame.
        /// </summary>
        private string m_StatusTextContent;

        private DroneManager DroneManager => GameEntry.DroneMgr;

        /// <summary>
        /// Status text ids this form reacts to. OnUpdate ignores all other ids, and only these ids
        /// are reset on the manager.
        /// </summary>
        private readonly uint[] ValidId = { 4, 5, 6, 7, 8, 43, 44, 50, 51, 109 };

        /// <summary>
        /// Calibration phase. UpdateMagnetometerStatus maps each value to a sprite, button label
        /// and tip text.
        /// </summary>
        private enum MagnetometerStatus : byte
        {
            Preparing,
            Horizontal,
            Vertical,
            Failure,
            Success
        }

        /// <summary>
        /// Listeners are added once at init rather than in OnOpen, so reopening the form does not
        /// duplicate them.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_NetDevice = userData as NetDevice;
            FadeInAlpha(0.3f);
            m_Calibrating = false;
            // Clearing the stored content means a message identical to one from the previous
            // session still counts as new.
            m_TipsText.text = m_StatusTextContent = null;
            m_MagnetometerStatus = MagnetometerStatus.Preparing;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // The UI refresh runs before the device null check, so the panel reflects the current
            // state even when no device is set.
            UpdateMagnetometerStatus();
            if (m_NetDevice == null) return;
            var statusTextId = DroneManager.StatusTextId;
            // Continues only when the id is in ValidId and the content is non-empty. For example,
            // id 4 with new content makes UpdateTips switch to Vertical. Ids 8, 43 and 44 pass
            // this filter, but UpdateTips has no case for them, so they only update the stored
            // content.
            if (Array.FindIndex(ValidId, value => value == statusTextId) < 0 ||
                string.IsNullOrEmpty(DroneManager.StatusTextContent))
                return;
            if (m_StatusTextContent != DroneManager.StatusTextContent)
            {
                m_StatusTextContent = DroneManager.StatusTextContent;
                UpdateTips(statusTextId);
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // The exit command is sent only when calibration is still in progress and the device
            // is known. After ids 6, 50, 51 or 109 the flag is false, so no exit is sent.
            if (m_Calibrating && m_NetDevice != null)
            {
                var sysId = m_NetDevice.PlaneID; //退出指令
                CommunicationMgr.TCP.SendMavlinkMsg(GetFormationCmd_EXIT_CALMAG(sysId, sysId, 0), m_NetDevice, true);
            }

            // Resets to the Preparing look so the next open starts fresh. The sprite is set here
            // directly because OnUpdate does not run again until the form reopens.
            m_Calibrating = false;
            m_MagnetometerStatus = MagnetometerStatus.Preparing;
            m_ExampleImage.overrideSprite = m_HorizontalSprite;
            m_StatusTextContent = null;
            DroneManager.ResetStatusTextContentAndId(ValidId);
        }

        private void ButtonsAddListener()
        {
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
            m_CalibrateButton.onClick.AddListener(OnCalibrateButtonClickEvent);
        }

        private void OnCloseButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// Success closes the form, and Preparing or Failure starts a new attempt. Horizontal and
        /// Vertical do nothing; the button is hidden in those states anyway.
        /// </summary>
        private void OnCalibrateButtonClickEvent()
        {
            switch (m_MagnetometerStatus)
            {
                case MagnetometerStatus.Success:
                    m_Calibrating = false;
                    OnCloseButtonClickEvent();
                    break;
                case MagnetometerStatus.Preparing or MagnetometerStatus.Failure:
                    if (m_NetDevice == null)
                    {
                        Debug.LogError("飞机已断开连接，不能进行磁力计校准!");
                        return;
                    }

                    m_Calibrating = true;
                    m_MagnetometerStatus = MagnetometerStatus.Horizontal;
                    // Resets the manager's stored status for these ids before the enter command is
                    // sent, so a leftover value from an earlier attempt is not read as a reply.
                    DroneManager.ResetStatusTextContentAndId(ValidId);
                    var sysId = m_NetDevice.PlaneID; //进入指令
                    CommunicationMgr.TCP.SendMavlinkMsg(GetFormationCmd_ENTER_CALMAG(sysId, sysId, 0), m_NetDevice, true);
                    break;
            }
        }

        /// <summary>
        /// Maps a status id to a localized tip and a state change. Id 4 moves to Vertical, 6 and 50
        /// to Success, 51 to Failure, and 109 back to Preparing. Ids 5 and 7 leave the state
        /// unchanged and only keep m_Calibrating true.
        /// </summary>
        private void UpdateTips(uint statusTextId)
        {
            switch (statusTextId)
            {
                case 4:
                    DateTime startTime = DateTime.Now;
                    string text = GameEntry.Localization.GetString("64005");
                    // The predicate hides the tip once 2.5 seconds have passed since startTime.
                    // Each call to UpdateTips captures a fresh startTime, so tips from separate
                    // messages time out independently.
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_MagnetometerStatus = MagnetometerStatus.Vertical;
                    m_Calibrating = true;
                    break;
                case 5:
                    startTime = DateTime.Now;
                    text = GameEntry.Localization.GetString("64006");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_Calibrating = true;
                    break;
                case 6:
                    startTime = DateTime.Now;
                    text = GameEntry.Localization.GetString("64007");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_MagnetometerStatus = MagnetometerStatus.Success;
                    m_Calibrating = false;
                    break;
                case 7:
                    startTime = DateTime.Now;
                    text = GameEntry.Localization.GetString("64008");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_Calibrating = true;
                    break;
                case 50:
                    startTime = DateTime.Now;
                    text = GameEntry.Localization.GetString("64010");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_MagnetometerStatus = MagnetometerStatus.Success;
                    m_Calibrating = false;
                    break;
                case 51:
                    startTime = DateTime.Now;
                    text = GameEntry.Localization.GetString("12140");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_MagnetometerStatus = MagnetometerStatus.Failure;
                    m_Calibrating = false;
                    break;
                case 109:
                    startTime = DateTime.Now;
                    text = GameEntry.Localization.GetString("64009");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - startTime).TotalSeconds >= 2.5,
                        TipItem.TipsLevel.Low);
                    m_MagnetometerStatus = MagnetometerStatus.Preparing;
                    m_Calibrating = false;
                    break;
            }
        }

        /// <summary>
        /// Called every frame from OnUpdate, so a state change shows on the next frame. Failure and
        /// Success leave the sprite unchanged; for example, a failure during the vertical step
        /// keeps the vertical image.
        /// </summary>
        private void UpdateMagnetometerStatus()
        {
            switch (m_MagnetometerStatus)
            {
                case MagnetometerStatus.Preparing:
                    m_ExampleImage.overrideSprite = m_HorizontalSprite;
                    m_CalibrateButton.gameObject.SetActive(true);
                    m_CalibrateButtonText.text = GameEntry.Localization.GetString("12109");
                    m_TipsText.text = GameEntry.Localization.GetString("64002");
                    break;
                case MagnetometerStatus.Horizontal:
                    m_ExampleImage.overrideSprite = m_HorizontalSprite;
                    m_CalibrateButton.gameObject.SetActive(false);
                    m_CalibrateButtonText.text = GameEntry.Localization.GetString("12109");
                    m_TipsText.text = GameEntry.Localization.GetString("64002");
                    break;
                case MagnetometerStatus.Vertical:
                    m_ExampleImage.overrideSprite = m_VerticalSprite;
                    m_CalibrateButton.gameObject.SetActive(false);
                    m_CalibrateButtonText.text = GameEntry.Localization.GetString("12109");
                    m_TipsText.text = GameEntry.Localization.GetString("64003");
                    break;
                case MagnetometerStatus.Failure:
                    m_CalibrateButton.gameObject.SetActive(true);
                    m_CalibrateButtonText.text = GameEntry.Localization.GetString("12141");
                    m_TipsText.text = GameEntry.Localization.GetString("64004");
                    break;
                case MagnetometerStatus.Success:
                    m_CalibrateButton.gameObject.SetActive(true);
                    m_CalibrateButtonText.text = GameEntry.Localization.GetString("12109");
                    m_TipsText.text = GameEntry.Localization.GetString("64003");
                    break;
            }
        }
    }
}
