/*
 * Runs the single-aircraft piloting screen: it marks the app mode as aerial, opens the video feed
 * for the linked plane, and turns button clicks into take-photo, start-recording and
 * stop-recording commands sent through LinkedManager. Each command reply arrives through the ack
 * listeners, and its result code picks a localized tip. Events from the options panel and the
 * special-motions panel decide which HUD groups are shown and whether the sticks and the options
 * button respond. The flags m_VideoRecordMode, m_VideoRecording and m_OpenVideo are shared by the
 * click handlers, the sprite updaters and the per-frame timer. InitPilotForm must run before
 * OnClose, because OnClose disposes the listeners that InitPilotForm creates and does not check
 * them for null first.
 */
using CommunicationMgr;
using DG.Tweening;
using GameFramework.Event;
using GameFramework;
using GameFramework.Resource;
using MAVLink;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace GameMain
{
    /// <summary>
    /// Most overrides call the base version first, so the shared pilot setup runs before the
    /// aerial-specific steps.
    /// </summary>
    public class AerialForm : PilotForm
    {
        #region 私有成员
        /// <summary>
        /// Created in CreateOrDisposeAckListeners(true) and keyed by the ack's cmd byte. It stays
        /// null until InitPilotForm runs, and it is passed to every photo and recording command in
        /// this form.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener = null;
        /// <summary>
        /// Keyed by cmd like the plane ack listener. The result field of the extended ack is what
        /// the command callbacks below switch on to choose their tip.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener = null;
        /// <summary>
        /// Holds the delegate returned by AddMLMsgListener, so that the very same delegate can be
        /// handed to RemoveListener on close.
        /// </summary>
        private UnityAction<MAVLinkMessage, System.Net.EndPoint> m_OnFormationAck = null;
        #endregion

        #region SerializeField 变量
        [SerializeField] private Image m_ReturnButtonBackground;
        [Header("仅供单机驾驶测试"), SerializeField] private Button m_OpenOrCloseVideoButton;
        [SerializeField] private Text m_OpenOrCloseVideoText;
        /// <summary>
        /// Mirrors what the open/close video button shows. It is written only by
        /// UpdateVideoButtonColorAndText.
        /// </summary>
        private bool m_OpenVideo;
        [Header("相册/更多功能按钮"), SerializeField]
        private Button m_PhotographButton;
        [SerializeField] private Button m_OptionsButton;
        [Header("拍照/录像按钮"), SerializeField]
        private RectTransform m_PhotoOrVideoBgRect;
        [SerializeField] private Button m_PhotoOrVideoModeButton;
        [SerializeField] private Sprite m_PhotoModeSprite;
        [SerializeField] private Sprite m_VideoModeSprite;
        /// <summary>
        /// True means video mode and false means photo mode. It is written only by
        /// UpdatePhotoOrVideoModeButtonSprite.
        /// </summary>
        private bool m_VideoRecordMode;
        [SerializeField] private Button m_PhotoOrVideoButton;
        [SerializeField] private Sprite m_PhotoSprite;
        [SerializeField] private Sprite m_VideoSprite;
        [SerializeField] private Sprite m_VideoingSprite;
        [Header("录像时间"), SerializeField]
        private RectTransform m_VideoTimePanel;
        [SerializeField] private Text m_VideoTimeText;
        /// <summary>
        /// Seconds added up while recording. UpdateVideoTimePanel resets it to 0 on every frame in
        /// which m_VideoRecording is false.
        /// </summary>
        private float m_VideoCurrentTime;
        /// <summary>
        /// Is set true only through UpdatePhotoOrVideoButtonSprite(true), and that only happens in
        /// video mode after a start ack with result 1.
        /// </summary>
        private bool m_VideoRecording;
        /// <summary>
        /// The delayed stop-recording that OnClose schedules. OnOpen kills it.
        /// </summary>
        private Tween m_StopVideoRecordTween;
        [Header("更多功能面板"), SerializeField]
        private OptionsPanel m_OptionsPanel;
        [SerializeField] private SpecialMotionsPanel m_SpecialMotionsPanel;
        [SerializeField] private RectTransform m_TopPanelRectTransform;
        [SerializeField] private RectTransform m_BottomPanelRectTransform;
        [SerializeField] private RectTransform m_StickPanelRectTransform;
        #endregion

        #region 显示→隐藏: 从打开UI到开始关闭UI(动画播放前)
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Aerial);
            // Killing the pending tween here means that closing and reopening within 0.5 s does
            // not send a stop-recording command into the new session.
            m_StopVideoRecordTween?.Kill();
            m_StopVideoRecordTween = null;
            // The check uses Unity's object bool, so the options panel keeps its own anchors when
            // no safe-area panel is assigned. Otherwise it copies the safe-area anchors so both
            // cover the same region.
            if (m_SafeAreaPanel)
            {
                RectTransform optionsPanelRect = m_OptionsPanel.transform as RectTransform;
                optionsPanelRect.anchorMin = m_SafeAreaPanel.anchorMin;
                optionsPanelRect.anchorMax = m_SafeAreaPanel.anchorMax;
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // The timer runs before the options button refresh on each frame. Both only read or
            // write this form's own fields and the linked plane state.
            UpdateVideoTimePanel(elapseSeconds);
            UpdateOptionsButtonInteractable();
        }
        #endregion

        #region 显示→隐藏→回收: 从开始关闭UI(动画播放后/无动画)到资源回收完成 (→注意: 连续打开多个Form时串行关闭顺序)
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // 1.刷新驾驶界面状态变量  2.主动断开图传不死检测(避免图传过程中退出单机驾驶界面的情况)
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);
            
            // Must come after InitPilotForm has created the listeners, since Dispose is called on
            // them directly.
            CreateOrDisposeAckListeners(false);

            // Each -= matches a += in InitPilotForm, so a later initialization does not leave
            // handlers attached twice.
            m_OptionsPanel.Shutdown();
            m_OptionsPanel.ConfirmButtonClickEvent -= OnOptionConfirmButtonClickEvent;
            m_OptionsPanel.SpecialMotionsEvent -= OnSpecialMotionsEvent;
            m_SpecialMotionsPanel.Shutdown();
            m_SpecialMotionsPanel.OpenOrCloseVideoEvent -= OnOpenOrCloseVideoEvent;
            m_SpecialMotionsPanel.StartTrackingEvent -= OnStartTrackingEvent;
            m_SpecialMotionsPanel.StopTrackingEvent -= OnStopTrackingEvent;
            m_SpecialMotionsPanel.QuitSpecialMotionsEvent -= OnQuitSpecialMotionsEvent;

            // Video is closed at once, while the stop-recording command follows 0.5 s later
            // through a tween. The command is sent with no listeners and no callback, so no result
            // is reported here.
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false, null, null, null);
            m_StopVideoRecordTween = DOTweenUtility.SingleDOTweenTo(0.5f, () =>
            {
                LinkedManager.PlaneStopRecording(null, null, null);
            });
        }
        #endregion

        #region void OnConnectedDevice(object sender, GameEventArgs e) 连接设备成功
        /// <summary>监听 与无人飞机 已经连接的设备(仅单机连接操控时,与之连接的是无人飞机本机对象)/与自组网连接的从机 连接成功事件</summary>
        protected override void OnConnectedDevice(object sender, GameEventArgs e)
        {
            // Reopens the video feed whenever a device connects. The failure callback logs the
            // problem, runs LoadedVideoFailureCallback and sets m_VideoPlayError.
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
            {
                Debug.Log($"设备连接后重开图传失败! {DateTime.Now:HH:mm:ss}");
                LoadedVideoFailureCallback();
                m_VideoPlayError = true;
            }, null);
        }
        #endregion
        #region void OnDisConnectedDevice(object sender, GameEventArgs e) 设备断开连接
        /// <summary>监听 与无人飞机 已经连接的设备(仅单机连接操控时,与之连接的是无人飞机本机对象)/与自组网连接的从机 断连事件</summary>
        protected override void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            DisConnectedDeviceEventArgs ne = e as DisConnectedDeviceEventArgs;
            // Returns early unless no plane is currently linked and the lost device's SN equals
            // the last linked plane's SN. In other words, it only reacts to losing the plane this
            // form was flying.
            if (LinkedPlane != null || LastLinkedPlaneSN != ne.NetDevice.SN) return;
            Debug.Log($"单机驾驶界面设备断连事件,上一次连接的飞机的SN码:{LastLinkedPlaneSN},断连设备的SN码:{ne.NetDevice.SN}! {DateTime.Now:HH:mm:ss:fff}");
            // Makes the mask opaque white so that it covers the stale video frame.
            m_VideoMaskImage.color = new Color(1, 1, 1, 1);
            // 单机驾驶下设备断开连接后关闭图传
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false, null, null, null);
        }
        #endregion

        #region void InitPilotForm() 初始化飞手界面
        /// <summary>
        /// 初始化飞手界面
        /// </summary>
        protected override void InitPilotForm()
        {
            base.InitPilotForm();
            // The listeners are created first so that any command sent after initialization has
            // them to use.
            CreateOrDisposeAckListeners(true);
            #region 按钮状态
            // The button starts in the "video open" state, and m_OpenVideo becomes true.
            UpdateVideoButtonColorAndText(true);
            #endregion
            #region 初始操控
            InitLinkedPlane();
            #endregion
            #region options and special motions panel
            // Each panel is hidden, then initialized, then subscribed. OnClose undoes the
            // subscriptions in the same groups.
            m_OptionsPanel.gameObject.SetActive(false);
            m_OptionsPanel.Initialize();
            m_OptionsPanel.ConfirmButtonClickEvent += OnOptionConfirmButtonClickEvent;
            m_OptionsPanel.SpecialMotionsEvent += OnSpecialMotionsEvent;
            m_SpecialMotionsPanel.gameObject.SetActive(false);
            m_SpecialMotionsPanel.Initialize();
            m_SpecialMotionsPanel.OpenOrCloseVideoEvent += OnOpenOrCloseVideoEvent;
            m_SpecialMotionsPanel.StartTrackingEvent += OnStartTrackingEvent;
            m_SpecialMotionsPanel.StopTrackingEvent += OnStopTrackingEvent;
            m_SpecialMotionsPanel.QuitSpecialMotionsEvent += OnQuitSpecialMotionsEvent;
            #endregion
            // Resets the HUD to photo mode and not recording. m_VideoRecording is cleared directly
            // because UpdatePhotoOrVideoButtonSprite only writes that flag in video mode, and mode
            // was just set to photo.
            ShowAllButtonsAndSliders();
            UpdatePhotoOrVideoModeButtonSprite(false);
            m_VideoRecording = false;
            UpdatePhotoOrVideoButtonSprite(false);
            // Sticks take input and the options button is clickable at start.
            UpdateStickAndOptionsButtonInteractive(true, true);
        }
        /// <summary>
        /// 创建或销毁相关MavLink监听
        /// </summary> 
        /// <param name="create"></param>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                // The lambda's parameter shadows the type name. It returns the message's cmd byte,
                // which serves as the lookup key.
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>((mavlink_plane_ack_t) => { return mavlink_plane_ack_t.cmd; }, false, true);
                m_PlaneAckExtendListener = new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>((mavlink_plane_ack_extend_t) => { return mavlink_plane_ack_extend_t.cmd; }, false, true);
                // The second argument true is passed the same way to RemoveListener in the dispose
                // branch.
                m_OnFormationAck = MavLink.AddMLMsgListener<mavlink_formation_cmd_ack_t>(OnFormationAck, true);
            }
            else
            {
                // There is no null check, so this branch requires an earlier call with create set
                // to true.
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;
                m_PlaneAckExtendListener.Dispose();
                m_PlaneAckExtendListener = null;
                MavLink.RemoveListener<mavlink_formation_cmd_ack_t>(m_OnFormationAck, true);
                m_OnFormationAck = null;
            }
        }

        private void InitLinkedPlane()
        {
            // The mask and the decoder object are set up even when no plane is linked. Only the
            // video request is skipped in that case.
            m_VideoMaskImage.color = new Color(1, 1, 1, 1);
            m_VideoDecodeSample.gameObject.SetActive(true);
            if (LinkedPlane == null)
            {
                return;
            }
            // Same open-video request and failure handling as OnConnectedDevice, used here when
            // the form is initialized with a plane already linked.
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
            {
                Debug.Log($"进入单机驾驶后开启图传失败! {DateTime.Now:HH:mm:ss}");
                LoadedVideoFailureCallback();
                m_VideoPlayError = true;
            }, null);
        }
        #endregion

        #region void InitButtonsAndSliders() 初始化按钮和滑块
        protected override void InitButtonsAndSliders()
        {
            base.InitButtonsAndSliders();
            // Each button is cleared before AddListener, so re-running this method never stacks
            // duplicate handlers.
            m_OpenOrCloseVideoButton.onClick.RemoveAllListeners();
            m_OpenOrCloseVideoButton.onClick.AddListener(OnOpenOrCloseVideoButtonClickEvent);
            m_PhotographButton.onClick.RemoveAllListeners();
            m_PhotographButton.onClick.AddListener(OnPhotographButtonClickEvent);
            m_OptionsButton.onClick.RemoveAllListeners();
            m_OptionsButton.onClick.AddListener(OnOptionButtonClickEvent);
            m_PhotoOrVideoModeButton.onClick.RemoveAllListeners();
            m_PhotoOrVideoModeButton.onClick.AddListener(OnRecordOrPhotoModeButtonClickEvent);
            m_PhotoOrVideoButton.onClick.RemoveAllListeners();
            m_PhotoOrVideoButton.onClick.AddListener(OnRecordOrPhotoButtonClickEvent);
        }


        /// <summary>
        /// 返回按钮点击事件
        /// </summary>
        protected override void OnReturnButtonClickEvent()
        {
            // Both branches close the form with the same arguments. Only when the current
            // procedure is ProcedureDriving does GotoMenu(false) run first.
            if (GameEntry.Procedure.CurrentProcedure is ProcedureDriving procedureDriving)
            {
                procedureDriving.GotoMenu(false);
                Close(true, 0.3f);
            }
            else
            {
                Debug.LogError($"单机驾驶界面返回时,游戏当前流程{GameEntry.Procedure.CurrentProcedure}不是ProcedureDriving!");
                Close(true, 0.3f);
            }
        }
        /// <summary>
        /// 打开或关闭图传按钮点击事件
        /// </summary>
        private void OnOpenOrCloseVideoButtonClickEvent()
        {
            // The flag is flipped first and the command then reads the new value. For example, if
            // m_OpenVideo is true, the call with false sets it to false, and OpenOrCloseVideo then
            // receives false.
            UpdateVideoButtonColorAndText(!m_OpenVideo);
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, m_OpenVideo, null, null, null);
        }
        /// <summary>
        /// 相册按钮点击事件
        /// </summary>
        private void OnPhotographButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.AlbumForm, null);// 相册界面
        }
        /// <summary>
        /// 更多按钮点击事件
        /// </summary>
        private void OnOptionButtonClickEvent()
        {
            m_OptionsPanel.gameObject.SetActive(true);
        }
        /// <summary>
        /// 拍照/录像模式切换按钮点击事件
        /// </summary>
        private void OnRecordOrPhotoModeButtonClickEvent()
        {
            // Only switches the mode and its sprites, and no command is sent. In video mode the
            // shutter sprite still reflects m_VideoRecording.
            UpdatePhotoOrVideoModeButtonSprite(!m_VideoRecordMode);
        }
        /// <summary>
        /// 拍照/录像按钮点击事件
        /// </summary>
        private void OnRecordOrPhotoButtonClickEvent()
        {
            // Low memory blocks every photo or recording action. The tip's closure captures
            // startTime and returns true once 2.5 s have passed since the click.
            if (DroneManager.LowMemory)
            {
                DateTime startTime = DateTime.Now;
                var whether = GameEntry.Localization.GetString("50113");
                GameEntry.ShowMessageMgr.ShowTip(whether, () =>
                {
                    return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Warn);
                return;
            }

            UpdateRecordingOrTakePhotoCommand();

        }
        #endregion

        #region 监听回调处理部分
        private void OnFormationAck(mavlink_formation_cmd_ack_t formationCmd, System.Net.EndPoint endPoint)
        {
            Debug.Log($"单机驾驶垂直画圆、一键弹跳、一键环绕、360°自转、曲线飞行、一键翻滚等指令回调信息: cmd={formationCmd.cmd}, result={formationCmd.result}");
            // Result 241 fills localization key 50025 with the arguments 0.5 and 3.
            if (formationCmd.result == 241)
            {
                DateTime startTime = DateTime.Now;
                string warn = string.Format(GameEntry.Localization.GetString("50025"), 0.5f, 3);
                GameEntry.ShowMessageMgr.ShowTip(warn, () =>
                {
                    return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Warn);
            }
            if (formationCmd.result == 242)
            {
                DateTime startTime = DateTime.Now;
                // For a CMD_FLIP or CMD_BOUNCE command the value is 30, and for any other command
                // it is 1. For example, cmd CMD_FLIP with result 242 formats key 90038 with 30.
                byte minHeight = formationCmd.cmd == (byte)MAV_FORM_CMD.CMD_FLIP || formationCmd.cmd == (byte)MAV_FORM_CMD.CMD_BOUNCE ? (byte)30 : (byte)1;
                string warn = string.Format(GameEntry.Localization.GetString("90038"), minHeight); ;// 只有飞到{0}以上，才能飞此动作
                GameEntry.ShowMessageMgr.ShowTip(warn, () =>
                {
                    return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Warn);
            }
            // Runs for every ack result, not only 241 and 242, so any formation reply gives
            // control back to the sticks and the options button.
            UpdateStickAndOptionsButtonInteractive(true, true);
        }
        #endregion

        #region 更多面板和高级动作面板事件回调
        /// <summary>
        /// 更多面板确认按钮点击事件
        /// </summary>
        /// <param name="mavlinkCommandType"></param>
        private void OnOptionConfirmButtonClickEvent(MavlinkCommandType mavlinkCommandType)
        {
            // Command types not listed here change nothing.
            switch (mavlinkCommandType)
            {
                case MavlinkCommandType.FormationCommand:
                    // The options button is enabled only when no plane is linked. With a plane, it
                    // stays disabled until UpdateOptionsButtonInteractable turns it back on.
                    bool small = LinkedPlane == null;
                    UpdateStickAndOptionsButtonInteractive(true, small);
                    ShowAllButtonsAndSliders();
                    break;
                case MavlinkCommandType.LineWalking:
                    UpdateStickAndOptionsButtonInteractive(true, true);
                    ShowOrHideButtonsInLineWalkingType();
                    break;
                case MavlinkCommandType.TrackingTarget:
                    UpdateStickAndOptionsButtonInteractive(true, true);
                    ShowOrHideButtonsInColorTrackType(false);
                    break;
                case MavlinkCommandType.Calibration:
                    UpdateStickAndOptionsButtonInteractive(true, true);
                    ShowOrHideButtonsInCalibrationType();
                    break;
                // Flip reuses the line-walking layout.
                case MavlinkCommandType.Flip:
                    UpdateStickAndOptionsButtonInteractive(true, true);
                    ShowOrHideButtonsInLineWalkingType();
                    break;
            }
        }
        /// <summary>
        /// 更多面板特殊动作选项满足显示的条件时触发
        /// </summary>
        /// <param name="mavlinkCommandType"></param>
        private void OnSpecialMotionsEvent(MavlinkCommandType mavlinkCommandType)
        {
            // The options panel only raises this event; the special-motions panel decides what to
            // show for the command type.
            m_SpecialMotionsPanel.RefreshMavlinkCommand(mavlinkCommandType);
        }
        /// <summary>
        /// 高级动作语音循迹面板 开启/关闭图传 按钮点击事件回调
        /// 高级动作颜色追踪面板 开启/关闭图传 按钮点击事件回调
        /// </summary>
        /// <param name="mavlinkCommandType"></param>
        private void OnOpenOrCloseVideoEvent(MavlinkCommandType mavlinkCommandType)
        {
            // && binds tighter than ||, so the method returns when no plane is linked, or when the
            // type is neither LineWalking nor TrackingTarget.
            if (LinkedPlane == null || mavlinkCommandType != MavlinkCommandType.LineWalking && mavlinkCommandType != MavlinkCommandType.TrackingTarget) return;
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false, null, null, () =>
            {
                // A tween already pending from an earlier call is killed first, so only the latest
                // one sets m_VideoStopped, 0.5 s after the fifth callback runs.
                m_VideoStoppedTween?.Kill();
                m_VideoStoppedTween = DOTweenUtility.SingleDOTweenTo(0.5f, () =>
                {
                    m_VideoStopped = true;
                });
            });
        }
        /// <summary>
        /// 开始追踪按钮或追踪开始动作回调事件
        /// </summary>
        /// <param name="mavlinkCommandType"></param>
        private void OnStartTrackingEvent(MavlinkCommandType mavlinkCommandType)
        {
            // With tracking set to true, the top, bottom and stick panels stay visible.
            ShowOrHideButtonsInColorTrackType(true);
        }
        /// <summary>
        /// 主动或被动停止追踪回调事件
        /// </summary>
        private void OnStopTrackingEvent()
        {
            // With tracking set to false, those three panels are hidden.
            ShowOrHideButtonsInColorTrackType(false);
        }
        /// <summary>
        /// 高级动作退出面板事件
        /// </summary>
        private void OnQuitSpecialMotionsEvent(MavlinkCommandType mavlinkCommandType)
        {
            m_SpecialMotionsPanel.gameObject.SetActive(false);
            UpdateStickAndOptionsButtonInteractive(true, true);
            ShowAllButtonsAndSliders();
            // Passes the same command type, so video is closed only when leaving line walking or
            // tracking with a plane linked.
            OnOpenOrCloseVideoEvent(mavlinkCommandType);
        }
        #endregion

        #region 刷新界面或按钮状态
        /// <summary>
        /// 刷新更多按钮可点击状态
        /// </summary>
        private void UpdateOptionsButtonInteractable()
        {
            // This runs every frame and only ever enables the button. It does so when no plane is
            // linked, when DroneStatus is 0, or when DroneStatus is 2 and the button is disabled.
            // For any other status the button keeps whatever
            // UpdateStickAndOptionsButtonInteractive last set.
            if (LinkedPlane == null || LinkedPlane.DroneStatus == 0 || (LinkedPlane.DroneStatus == 2 && !m_OptionsButton.interactable))
            {
                m_OptionsButton.interactable = true;
            }
        }
        /// <summary>
        /// 控制UI摇杆和更多按钮不可响应和可响应状态
        /// </summary>
        /// <param name="raycastTarget">摇杆图片是否接受点击、位置移动等操作事件</param>
        /// <param name="interactable">选项按钮是否能被进行点击操作</param>
        private void UpdateStickAndOptionsButtonInteractive(bool raycastTarget, bool interactable)
        {
            // Unity's GetComponentsInChildren includes the stick's own Image, if it has one.
            // Element 0 is the only one whose raycastTarget is changed.
            Image[] leftJoystickImages = m_LeftStick.GetComponentsInChildren<Image>();
            Image[] rightJoystickImages = m_RightStick.GetComponentsInChildren<Image>();
            leftJoystickImages[0].raycastTarget = rightJoystickImages[0].raycastTarget = raycastTarget;
            m_OptionsButton.interactable = interactable;
            if (raycastTarget)
            {
                // The loops index the right arrays with the left array's length, so the two sticks
                // need matching image counts, and m_RightStickImages must be at least as long as
                // m_LeftStickImages.
                for (int i = 0; i < leftJoystickImages.Length; i++)
                {
                    leftJoystickImages[i].color = rightJoystickImages[i].color = Color.white;
                }
                // When enabled, the stick area is near-white at alpha 204/255 (about 0.8).
                Color areaColor = new Color(255f / 255f, 255f / 255f, 254f / 255f, 204f / 255f);
                for (int i = 0; i < m_LeftStickImages.Length; i++)
                {
                    m_LeftStickImages[i].color = m_RightStickImages[i].color = areaColor;
                }
            }
            else
            {
                // When disabled, the sticks use grey at 140/255 (about 0.55), and the area uses
                // the same grey at alpha 204/255.
                Color joystickColor = new Color(140f / 255f, 140f / 255f, 140f / 255f, 1);
                for (int i = 0; i < leftJoystickImages.Length; i++)
                {
                    leftJoystickImages[i].color = rightJoystickImages[i].color = joystickColor;
                }
                Color areaColor = new Color(140f / 255f, 140f / 255f, 140f / 255f, 204f / 255f);
                for (int i = 0; i < m_LeftStickImages.Length; i++)
                {
                    m_LeftStickImages[i].color = m_RightStickImages[i].color = areaColor;
                }
            }
        }
        /// <summary>
        /// 默认现实所有按钮 左右摇杆 竖直进度条
        /// </summary>
        private void ShowAllButtonsAndSliders()
        {
            // Restores every group that the layout methods below can hide. The ShowOrHide methods
            // only switch their own groups, so this call is what undoes them.
            m_ReturnButtonBackground.gameObject.SetActive(true);
            m_ReturnButton.gameObject.SetActive(true);
            m_PhotoOrVideoBgRect.gameObject.SetActive(true);
            m_RightLookUpButton.gameObject.SetActive(true);
            m_RightLookDownButton.gameObject.SetActive(true);
            m_CameraRotationGroup.SetActive(true);
            m_VerticalLayoutBgRect.gameObject.SetActive(true);
            m_TopPanelRectTransform.gameObject.SetActive(true);
            m_BottomPanelRectTransform.gameObject.SetActive(true);
            m_StickPanelRectTransform.gameObject.SetActive(true);
        }
        /// <summary>
        /// 高级行走或追踪活动隐藏按钮
        /// </summary>
        private void ShowOrHideButtonsInLineWalkingType()
        {
            // Hides the return controls and the vertical layout background, and leaves the shutter
            // and stick groups as they are.
            m_ReturnButtonBackground.gameObject.SetActive(false);
            m_ReturnButton.gameObject.SetActive(false);
            m_VerticalLayoutBgRect.gameObject.SetActive(false);
        }
        /// <summary>
        /// 高级行走或追踪活动隐藏按钮
        /// </summary>
        private void ShowOrHideButtonsInColorTrackType(bool tracking)
        {
            m_ReturnButtonBackground.gameObject.SetActive(false);
            m_ReturnButton.gameObject.SetActive(false);
            // The vertical layout background is hidden only while tracking. When not tracking it
            // is left as is, and the three panels are hidden instead.
            if (tracking)
            {
                m_TopPanelRectTransform.gameObject.SetActive(true);
                m_BottomPanelRectTransform.gameObject.SetActive(true);
                m_StickPanelRectTransform.gameObject.SetActive(true);
                m_VerticalLayoutBgRect.gameObject.SetActive(false);
            }
            else
            {
                m_TopPanelRectTransform.gameObject.SetActive(false);
                m_BottomPanelRectTransform.gameObject.SetActive(false);
                m_StickPanelRectTransform.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// 高级校准活动显示按钮
        /// </summary>
        private void ShowOrHideButtonsInCalibrationType()
        {
            // The same as the line-walking layout, except that the photo/video shutter group is
            // hidden as well.
            m_ReturnButtonBackground.gameObject.SetActive(false);
            m_ReturnButton.gameObject.SetActive(false);
            m_PhotoOrVideoBgRect.gameObject.SetActive(false);
            m_VerticalLayoutBgRect.gameObject.SetActive(false);
        }
        /// <summary>
        /// 刷新打开或关闭图传按钮状态
        /// </summary>
        /// <param name="openVideo">true(打开图传)</param>
        private void UpdateVideoButtonColorAndText(bool openVideo)
        {
            // The flag is stored before recoloring, so callers can read m_OpenVideo right
            // afterwards. While video is open, the label offers the close action, and the other
            // way round.
            m_OpenVideo = openVideo;
            if (openVideo)
            {
                m_OpenOrCloseVideoButton.image.color = Color.white;
                m_OpenOrCloseVideoText.color = new Color(133f / 255f, 242f / 255f, 222f / 255f);
                m_OpenOrCloseVideoText.text = "关闭图传";
            }
            else
            {
                m_OpenOrCloseVideoButton.image.color = Color.black;
                m_OpenOrCloseVideoText.color = Color.black;
                m_OpenOrCloseVideoText.text = "打开图传";
            }
        }
        /// <summary>
        /// 更新录像或拍照模式按钮背景图
        /// </summary>
        /// <param name="videoMode">true表示录像模式,false表示拍照模式</param>
        private void UpdatePhotoOrVideoModeButtonSprite(bool videoMode)
        {
            m_VideoRecordMode = videoMode;
            if (m_VideoRecordMode)
            {
                // In video mode the shutter sprite follows m_VideoRecording. In photo mode it is
                // always the photo sprite.
                m_PhotoOrVideoModeButton.image.overrideSprite = m_VideoModeSprite;
                m_PhotoOrVideoButton.image.overrideSprite = m_VideoRecording ? m_VideoingSprite : m_VideoSprite;
            }
            else
            {
                m_PhotoOrVideoModeButton.image.overrideSprite = m_PhotoModeSprite;
                m_PhotoOrVideoButton.image.overrideSprite = m_PhotoSprite;
            }
        }
        /// <summary>
        /// 更新录像或拍照按钮背景图
        /// </summary>
        /// <param name="videoing">true表示正在录像,false表示停止录像</param>
        private void UpdatePhotoOrVideoButtonSprite(bool videoing)
        {
            // In photo mode the videoing argument is ignored and m_VideoRecording is left
            // untouched.
            if (m_VideoRecordMode)
            {
                m_VideoRecording = videoing;
                m_PhotoOrVideoButton.image.overrideSprite = videoing ? m_VideoingSprite : m_VideoSprite;
            }
            else
            {
                m_PhotoOrVideoButton.image.overrideSprite = m_PhotoSprite;
            }
        }
        /// <summary>
        /// 更新左上方录像时间显示
        /// </summary>
        /// <param name="elapseSeconds">逻辑流逝时间</param>
        private void UpdateVideoTimePanel(float elapseSeconds)
        {
            // When not recording, the time is reset and the text cleared. The panel is hidden only
            // if it is active, which avoids calling SetActive on every frame.
            if (!m_VideoRecording)
            {
                m_VideoCurrentTime = 0;
                m_VideoTimeText.text = null;
                if (m_VideoTimePanel.gameObject.activeSelf)
                {
                    m_VideoTimePanel.gameObject.SetActive(false);
                }
                return;
            }

            // This clears the flag only in video mode. The rest of this frame still runs either
            // way.
            if (LinkedPlane == null && m_VideoRecording)
            {
                UpdatePhotoOrVideoButtonSprite(false);
            }

            // The flag is cleared here directly because UpdatePhotoOrVideoButtonSprite does not
            // clear it in photo mode. The stop result is only logged, and the low-memory tip is
            // shown for 2.5 s.
            if (DroneManager.LowMemory && m_VideoRecording)
            {
                UpdatePhotoOrVideoButtonSprite(false);
                m_VideoRecording = false;
                LinkedManager.PlaneStopRecording(m_PlaneAckListener, m_PlaneAckExtendListener, (mavlink_plane_ack_extend_t extend) =>
                {
                    Debug.Log($"低存储空间时自动停止录像的结果: {extend.result}");
                });
                DateTime startTime = DateTime.Now;
                var whether = GameEntry.Localization.GetString("50113");
                GameEntry.ShowMessageMgr.ShowTip(whether, () =>
                {
                    return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Warn);
            }

            if (!m_VideoTimePanel.gameObject.activeSelf)
            {
                m_VideoTimePanel.gameObject.SetActive(true);
            }
            // Example: 3725.4 s gives hour 1; minute is 3725.4 / 60 = 62.09, and 62.09 % 60 gives
            // 2; seconds is 3725.4 % 60 = 5.4, which truncates to 5. The text reads "01:02:05".
            // The byte and uint casts truncate rather than round.
            m_VideoCurrentTime += elapseSeconds;
            uint hour = (uint)(m_VideoCurrentTime / 3600);
            byte minute = (byte)(m_VideoCurrentTime / 60 % 60);
            byte seconds = (byte)(m_VideoCurrentTime % 60);
            m_VideoTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, seconds);
        }
        #endregion

        #region 特殊处理
        /// <summary>
        /// 电量栏显示或隐藏
        /// </summary>
        protected override void ShowOrHideHpVolume() { }

        #endregion


        /// <summary>
        /// In video mode it starts or stops recording depending on m_VideoRecording. In photo mode
        /// it plays the shutter sound if that setting is on, stops any running recording, then
        /// takes a photo. Every command goes through both ack listeners.
        /// </summary>
        private void UpdateRecordingOrTakePhotoCommand()
        {
            if (m_VideoRecordMode)
            {
                if (!m_VideoRecording)
                {
                    LinkedManager.PlaneStartRecording(m_PlaneAckListener, m_PlaneAckExtendListener, (mavlink_plane_ack_extend_t extend) =>
                    {
                        // Result codes 0 to 3 map to localization keys. Any other code yields
                        // null, which is still passed to ShowTip.
                        string warn = extend.result switch
                        {
                            0 => GameEntry.Localization.GetString("50106"),//LastingCommandResultDenied => "同时发送的录像指令都是开启或关闭
                            1 => GameEntry.Localization.GetString("50107"),//LastingCommandResultAccepted => "开始录像
                            2 => GameEntry.Localization.GetString("50108"),//_ResultInProgress => "上次关闭录像没完成，本次开启录像被拒绝
                            3 => GameEntry.Localization.GetString("50115"),//"不够目前设置的分辨率和帧率录像！（请重新设置）"
                            _ => null
                        };
                        DateTime startTime = DateTime.Now;
                        GameEntry.ShowMessageMgr.ShowTip(warn, () =>
                        {
                            return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                        }, TipItem.TipsLevel.Warn);
                        // Only result 1 marks recording as started. Any other result leaves the
                        // button and the flag unchanged.
                        if (extend.result == 1)
                        {
                            UpdatePhotoOrVideoButtonSprite(true);
                        }
                    });
                }
                else
                {
                    LinkedManager.PlaneStopRecording(m_PlaneAckListener, m_PlaneAckExtendListener, (mavlink_plane_ack_extend_t extend) =>
                    {
                        string warn = extend.result switch
                        {
                            0 => GameEntry.Localization.GetString("50109"),//LastingCommandResultDenied => "同时下发了同一个命令的停止
                            1 => GameEntry.Localization.GetString("50110"),//LastingCommandResultAccepted => "停止录像
                            2 => GameEntry.Localization.GetString("50109"),//_ResultInProgress => "上次开启录像没完成，本次停止录像被拒绝
                            3 => GameEntry.Localization.GetString("50115"),
                            _ => null
                        };
                        DateTime startTime = DateTime.Now;
                        GameEntry.ShowMessageMgr.ShowTip(warn, () =>
                        {
                            return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                        }, TipItem.TipsLevel.Warn);
                        // Any result of 1 or more, including 2 and 3, clears the recording state.
                        // Result 0 leaves it unchanged.
                        if (extend.result >= 1)
                        {
                            UpdatePhotoOrVideoButtonSprite(false);
                        }
                    });
                }
            }
            else
            {
                // The shutter sound depends only on the ShutterSetting value and plays before the
                // command is sent.
                if (GameEntry.Setting.GetBool("ShutterSetting"))
                {
                    GameEntry.Sound.PlaySound((int)AudioId.Shutter, null, null);// 镜头快门音播放
                }

                // The stop is sent before the photo command. Unlike the video-mode stop, the flag
                // is cleared at once instead of waiting for the ack.
                if (m_VideoRecording)
                {
                    LinkedManager.PlaneStopRecording(m_PlaneAckListener, m_PlaneAckExtendListener, (mavlink_plane_ack_extend_t extend) =>
                    {
                        string warn = extend.result switch
                        {
                            0 => GameEntry.Localization.GetString("50109"),//LastingCommandResultDenied => "同时下发了同一个命令的停止
                            1 => GameEntry.Localization.GetString("50110"),//LastingCommandResultAccepted => "停止录像
                            2 => GameEntry.Localization.GetString("50109"),//_ResultInProgress => "上次开启录像没完成，本次停止录像被拒绝
                            3 => GameEntry.Localization.GetString("50115"),
                            _ => null
                        };
                        DateTime startTime = DateTime.Now;
                        GameEntry.ShowMessageMgr.ShowTip(warn, () =>
                        {
                            return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                        }, TipItem.TipsLevel.Warn);
                    });
                    m_VideoRecording = false;
                }

                // In photo mode this only sets the photo sprite, and m_VideoRecording is not
                // changed.
                UpdatePhotoOrVideoButtonSprite(false);
                // The photo result uses the same 0 to 3 mapping to localization keys, and shows
                // its tip for 2.5 s.
                LinkedManager.PlaneTakePhoto(m_PlaneAckListener, m_PlaneAckExtendListener, (mavlink_plane_ack_extend_t extend) =>
                {
                    string warn = extend.result switch
                    {
                        0 => GameEntry.Localization.GetString("50112"),//LastingCommandResultDenied => "拍照失败，同时下发了拍照命令
                        1 => GameEntry.Localization.GetString("50111"),//LastingCommandResultAccepted => "拍照成功
                        2 => GameEntry.Localization.GetString("50112"),//_ResultInProgress => "拍照失败，正在拍照中
                        3 => GameEntry.Localization.GetString("50115"),//"不够目前设置的分辨率和帧率录像！（请重新设置）"
                        _ => null
                    };
                    DateTime startTime = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(warn, () =>
                    {
                        return (DateTime.Now - startTime).TotalSeconds >= 2.5;
                    }, TipItem.TipsLevel.Warn);
                });
            }
        }
    }
}
