/*
 * Runs the special-motion panel for line walking, colour target tracking, crosshair calibration
 * and flips. RefreshMavlinkCommand picks the motion type, and Initialize or Shutdown reset the
 * panel. The panel creates MAVLink reply listeners when enabled and disposes them when disabled.
 * Each frame, Update checks the battery, moves the crosshair or tracking frame on a click, and
 * reads flip swipes or arrow keys. The start/pause and quit buttons send commands through
 * LinkedManager, often after DynamicSwitchVideoResolution finishes its two-stage resolution
 * switch. For tracking, a coroutine samples the screen under the frame down to 7x7 BGR bytes,
 * sends them, then moves and resizes the frame from each reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommunicationMgr;
using DG.Tweening;
using GameFramework;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace GameMain
{
    /// <summary>
    ///     专属动作控制面板
    /// </summary>
    public class SpecialMotionsPanel : MonoBehaviour
    {
        #region 委托函数

        /// <summary>
        /// Handler type for OpenOrCloseVideoEvent, which DynamicSwitchVideoResolution receives as a
        /// parameter and raises with the current motion type once a resolution switch has succeeded
        /// or failed.
        /// </summary>
        public delegate void OpenOrCloseVideoDelegate(MavlinkCommandType type);

        /// <summary>
        ///     退出专属动作委托函数
        /// </summary>
        /// <param name="type">动作类型</param>
        public delegate void QuitSpecialMotionsDelegate(MavlinkCommandType type);

        /// <summary>
        ///     开启追踪委托函数
        /// </summary>
        /// <param name="type">动作类型</param>
        public delegate void StartTrackingDelegate(MavlinkCommandType type);

        /// <summary>
        ///     关闭追踪委托函数
        /// </summary>
        public delegate void StopTrackingDelegate();

        #endregion

        /// <summary>
        ///     翻滚方向
        /// </summary>
        private enum FlipDirection : byte
        {
            /// <summary>
            /// None is what both direction readers return when no swipe or key press was seen this
            /// frame; passed to ShowArrowImageByFlipDirection it only resets the arrows without
            /// animating one.
            /// </summary>
            None = 0,
            /// <summary>
            /// FlipByDirection maps each of the four directions one-to-one onto a
            /// DIRECTION_OF_MOTION value before building the flip command.
            /// </summary>
            Forward = 1,
            Back = 2,
            Left = 3,
            Right = 4
        }

        /// <summary>
        ///     追踪方框默认大小
        /// </summary>
        private readonly Vector2 m_InnerFrameSizeDelta = new Vector2(160, 160);

        /// <summary>
        ///     巡线颜色：255白色 0黑色
        /// </summary>
        private byte m_LineColor = 255;

        /// <summary>
        ///     飞行翻滚默认持续时间,翻滚持续3秒后才能进行操作(单位秒)
        /// </summary>
        private readonly byte m_FlipDefaultDuration = 3;

        /// <summary>
        ///     飞机指令应答监听器
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;

        /// <summary>
        ///     巡线指令控制回复监听器
        /// </summary>
        private MavLinkKeyListener<uint, mavlink_line_walking_t> m_LineWalkingCmdAckListener;

        /// <summary>
        ///     颜色追踪指令回复监听器
        /// </summary>
        private MavLinkKeyListener<ulong, mavlink_color_track_target_ret_t> m_ColorTrackTargetRetCmdAckListener;

        /// <summary>
        ///     巡线LED颜色切换按钮
        /// </summary>
        [SerializeField] private Button m_LineColorSwitchButton;

        /// <summary>
        ///     黑色巡线LED图片
        /// </summary>
        [SerializeField] private Sprite m_LineBlackSprite;

        /// <summary>
        ///     白色巡线LED图片
        /// </summary>
        [SerializeField] private Sprite m_LineWhiteSprite;

        /// <summary>
        ///     开始/暂停按钮
        /// </summary>
        [SerializeField] private Button m_PlayPauseButton;

        /// <summary>
        ///     开始图片
        /// </summary>
        [SerializeField] private Sprite m_StartSprite;

        /// <summary>
        ///     暂停图片
        /// </summary>
        [SerializeField] private Sprite m_PauseSprite;

        /// <summary>
        ///     退出按钮
        /// </summary>
        [SerializeField] private Button m_QuitButton;

        /// <summary>
        ///     外部框选框
        /// </summary>
        [Header("限制框")] [SerializeField] private Image m_OuterFrameImage;

        /// <summary>
        ///     内部框选框
        /// </summary>
        [SerializeField] private Image m_InnerFrameImage;

        /// <summary>
        ///     限制框
        /// </summary>
        [SerializeField] private Image m_LimitFrameImage;

        /// <summary>
        ///     实线框
        /// </summary>
        [SerializeField] [Tooltip("实线框")] private Sprite m_SolidFrameSprite;

        /// <summary>
        ///     虚线框
        /// </summary>
        [SerializeField] [Tooltip("虚线框")] private Sprite m_DottedFrameSprite;

        /// <summary>
        ///     左箭头
        /// </summary>
        [Header("翻滚")] [SerializeField] private Image m_LeftArrowImage;

        /// <summary>
        ///     前箭头
        /// </summary>
        [SerializeField] private Image m_ForwardArrowImage;

        /// <summary>
        ///     右箭头
        /// </summary>
        [SerializeField] private Image m_RightArrowImage;

        /// <summary>
        ///     后箭头
        /// </summary>
        [SerializeField] private Image m_BackArrowImage;

        /// <summary>
        ///     DoTween动画
        /// </summary>
        private Sequence m_Sequence;

        /// <summary>
        ///     准星
        /// </summary>
        [Header("准星")] [SerializeField] private Image m_CrossImage;

        /// <summary>
        ///     提示文字
        /// </summary>
        [SerializeField] private Text m_TipsText;

        /// <summary>
        ///     是否执行巡线：默认不执行
        /// </summary>
        private bool m_LinkWalking;

        /// <summary>
        ///     是否执行颜色追踪：默认不执行
        /// </summary>
        private bool m_Tracking;

        /// <summary>
        ///     检测自驾仪是否低电量后，是否已经发送过停止指令
        /// </summary>
        private bool m_StopCommandWhenLowBattery;

        /// <summary>
        ///     颜色追踪指令编号
        /// </summary>
        private byte m_TrackTargetFunId;

        /// <summary>
        ///     追踪方框图像数据
        /// </summary>
        private byte[] m_ColorTrackData;

        /// <summary>
        ///     蓝牙连接管理
        /// </summary>
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;

        /// <summary>
        ///     飞机指定连接管理
        /// </summary>
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        /// <summary>
        ///     专属动作类型
        /// </summary>
        private MavlinkCommandType m_MavlinkCommandType;

        /// <summary>
        ///     当前分辨率类型
        /// </summary>
        private byte m_CurrentResolutionType;

        /// <summary>
        ///     触摸开始位置
        /// </summary>
        private Vector2[] m_TouchBeginPosition;

        /// <summary>
        ///     触摸结束位置
        /// </summary>
        private Vector2[] m_TouchEndPosition;

        /// <summary>
        ///     飞行翻滚允许期间状态持续时间,翻滚持续3秒后才能进行操作(单位秒)
        /// </summary>
        private float m_FlipDuration;

        /// <summary>
        ///     打开或关闭视频事件
        /// </summary>
        public event OpenOrCloseVideoDelegate OpenOrCloseVideoEvent;

        /// <summary>
        ///     启动追踪事件
        /// </summary>
        public event StartTrackingDelegate StartTrackingEvent;

        /// <summary>
        ///     停止追踪事件
        /// </summary>
        public event StopTrackingDelegate StopTrackingEvent;

        /// <summary>
        ///     退出专属动作事件
        /// </summary>
        public event QuitSpecialMotionsDelegate QuitSpecialMotionsEvent;

        #region Mono生命周期函数

        /// <summary>
        ///     开始事件
        /// </summary>
        private void OnEnable()
        {
            // Listeners are rebuilt on every enable, so they exist only while the panel is active;
            // DynamicSwitchVideoResolution and ListenTrackAck both use them and expect them to be
            // non-null.
            CreateOrDisposeAckListeners(true);
        }

        /// <summary>
        ///     结束事件
        /// </summary>
        private void OnDisable()
        {
            // Handlers registered on the old listener instances, such as the tracking reply
            // handler from ListenTrackAck, are not carried over to the instances the next OnEnable
            // creates.
            CreateOrDisposeAckListeners(false);
        }

        /// <summary>
        ///     加载事件
        /// </summary>
        private void Awake()
        {
            // Button handlers are added once in Awake rather than OnEnable, so hiding and showing
            // the panel does not stack duplicate click handlers.
            m_LineColorSwitchButton.onClick.AddListener(OnLineColorSwitchButtonClickEvent);
            m_PlayPauseButton.onClick.AddListener(OnPlayOrStopButtonClickEvent);
            m_QuitButton.onClick.AddListener(OnQuitButtonClickEvent);
        }

        /// <summary>
        ///     更新事件
        /// </summary>
        private void Update()
        {
            //状态检测，无人机低电量就强制退出所有状态
            StopCommandWhenLowBattery();
            //更新准星图片位置
            UpdateCrossImagePosition();
            //更新外部框选图的位置
            UpdateOutlineImagePosition();
            //翻滚按键响应
            FlipByDirection();
            //LED颜色切换只支持单架飞机操作
            m_LineColorSwitchButton.interactable = !m_LinkWalking;
        }

        #endregion

        /// <summary>
        ///     创建/销毁指令回复监听器
        /// </summary>
        /// <param name="create">创建：true销毁：false</param>
        private void CreateOrDisposeAckListeners(bool create)
        {
            //创建
            if (create)
            {
                //飞机应答信息监听器
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>(ack => ack.cmd, false, true);
                //巡线控制指令回复监听器
                m_LineWalkingCmdAckListener = new MavLinkKeyListener<uint, mavlink_line_walking_t>(line => line.fun_id, false, true);
                //颜色追踪指令回复监听器
                m_ColorTrackTargetRetCmdAckListener = new MavLinkKeyListener<ulong, mavlink_color_track_target_ret_t>(
                    ack => { return m_TrackTargetFunId; }, false, true);
                //巡线结果回复消息
                m_LineWalkingCmdAckListener.Listen(0, lineWalking =>
                {
                    // This handler is registered under key 0, matched against fun_id by the
                    // selector above. A result of 0 or 1 ends the walk on the panel side: it
                    // clears the flag and shows the start sprite again through
                    // UpdatePlaneCmdButtonAndText(false).
                    if (lineWalking.result == 0 || lineWalking.result == 1)
                    {
                        m_LinkWalking = false;
                        UpdatePlaneCmdButtonAndText(m_LinkWalking);
                        m_TipsText.text = GameEntry.Localization.GetString("50020");
                    }

                    // Every reply is logged, including results other than 0 or 1, which leave the
                    // walking state unchanged.
                    Debug.Log($"巡线结果result={lineWalking.result}");
                });
            }
            else //销毁
            {
                // All three listeners are disposed and cleared together, mirroring the creation
                // branch.
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;
                m_LineWalkingCmdAckListener.Dispose();
                m_LineWalkingCmdAckListener = null;
                m_ColorTrackTargetRetCmdAckListener.Dispose();
                m_ColorTrackTargetRetCmdAckListener = null;
            }
        }

        /// <summary>
        ///     更新飞机指令按键和文字
        /// </summary>
        /// <param name="stopPlaneCmd">停止巡航</param>
        private void UpdatePlaneCmdButtonAndText(bool stopPlaneCmd)
        {
            // True shows the pause sprite, meaning walking or tracking is running, and false shows
            // start. Calibration always shows start. Any other type, including Flip and the
            // neutral FormationCommand, returns without touching the sprite.
            switch (m_MavlinkCommandType)
            {
                //巡线停止
                case MavlinkCommandType.LineWalking:
                    m_PlayPauseButton.image.overrideSprite = stopPlaneCmd ? m_PauseSprite : m_StartSprite;
                    break;
                case MavlinkCommandType.TrackingTarget:
                    m_PlayPauseButton.image.overrideSprite = stopPlaneCmd ? m_PauseSprite : m_StartSprite;
                    break;
                case MavlinkCommandType.Calibration:
                    m_PlayPauseButton.image.overrideSprite = m_StartSprite;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        ///     点击切换巡线LED按钮事件
        /// </summary>
        private void OnLineColorSwitchButtonClickEvent()
        {
            // Toggles the line colour between 255 and 0. The value is passed to every LineWalking
            // call, so a change only matters for the next start or stop command; Update keeps the
            // button non-interactable while walking.
            m_LineColor = m_LineColor == 255 ? (byte)0 : (byte)255;
            // The sprite follows the value just toggled: 255 shows the white sprite and 0 shows
            // the black one.
            m_LineColorSwitchButton.image.overrideSprite = m_LineColor == 255 ? m_LineWhiteSprite : m_LineBlackSprite;
        }

        /// <summary>
        ///     点击开始/暂停按键按钮事件
        /// </summary>
        private void OnPlayOrStopButtonClickEvent()
        {
            uint execStop;
            uint distance;
            switch (m_MavlinkCommandType)
            {
                //巡线操作
                case MavlinkCommandType.LineWalking:
                    // Walking and tracking both require the altitude check with a normal range of
                    // 35 to 300 and a message range of 50 to 300. When the check fails, a tip
                    // appears and the click does nothing else, leaving the flag unchanged.
                    if (IsPilotHeightAndBatteryNormal(35, 300, 50, 300))
                    {
                        //巡线功能码[0:开始巡线/1:暂停巡线/2:继续巡线/10:停止巡线]
                        execStop = (uint)(m_LinkWalking ? 10 : 0);
                        //巡线距离
                        distance = uint.MaxValue;
                        // The flag is flipped after execStop was computed from the old state. A
                        // press while idle yields code 0 (start) and sets walking true; a press
                        // while walking yields 10 (stop) and sets it false.
                        m_LinkWalking = !m_LinkWalking;
                        UpdatePlaneCmdButtonAndText(m_LinkWalking);
                        //向飞机发送巡线指令
                        if (LinkedPlane != null)
                        {
                            //打开巡线需要查询网络特效<分辨率[飞行高度7米]>
                            if (execStop == 0)
                            {
                                // Starting first switches the video to resolution type 2 and sends
                                // the start command from the callback. The callback runs at once
                                // if type 2 is already cached, otherwise after the ack chain
                                // finishes, on failure as well as success.
                                m_TipsText.text = GameEntry.Localization.GetString("50021");
                                DynamicSwitchVideoResolution(2, OpenOrCloseVideoEvent, () =>
                                {
                                    LinkedManager.LineWalking(execStop, distance, 0, m_LineColor, 0,
                                        null, null);

                                });
                            }
                            //关闭巡线
                            else
                            {
                                m_TipsText.text = GameEntry.Localization.GetString("50020");
                                // Stopping sends code 10 straight away with no resolution change;
                                // the resolution is restored only when the panel is quit.
                                LinkedManager.LineWalking(execStop, distance, 0, m_LineColor, 0,
                                    null, null);
                            }

                        }
                        else
                        {
                            // With no linked plane the flag and sprite still toggle, but no
                            // command is sent.
                            m_TipsText.text = GameEntry.Localization.GetString("50020");
                        }
                    }

                    break;
                //追踪目标
                case MavlinkCommandType.TrackingTarget:
                    //结束追踪
                    if (m_Tracking)
                    {
                        // The stop branch runs before the altitude check, so tracking can always
                        // be stopped. It clears the sampled colours, recentres the outer frame,
                        // restores the 160x160 inner size and sends function id 3 with no colour
                        // data.
                        m_Tracking = false;
                        m_ColorTrackData = null;
                        m_InnerFrameImage.color = Color.white;
                        m_TipsText.text = GameEntry.Localization.GetString("50020");
                        StopTrackingEvent?.Invoke();
                        m_OuterFrameImage.rectTransform.anchoredPosition = new Vector2(0, 0);
                        m_InnerFrameImage.rectTransform.sizeDelta = m_InnerFrameSizeDelta;
                        m_TrackTargetFunId = 3;
                        //发送停止追踪标准帧
                        LinkedManager.ColorTrackTarget(m_TrackTargetFunId,
                            0, 0, null, 0, 0, 0, 0);
                        // The early return skips the altitude check and the start path below.
                        UpdatePlaneCmdButtonAndText(m_Tracking);
                        return;
                    }

                    // Starting is gated by the same altitude check as line walking; if it fails,
                    // m_Tracking stays false.
                    if (IsPilotHeightAndBatteryNormal(35, 300, 50, 300))
                    {
                        m_Tracking = true;
                        // Red marks tracking as requested with no target yet; ListenTrackAck turns
                        // the frame green when a target is reported and back to red when one is
                        // lost.
                        Color redColor = new Color(0.9608f, 0.3333f, 0.3333f, 1f); //红色
                        m_InnerFrameImage.color = redColor;
                        m_TipsText.text = GameEntry.Localization.GetString("50020");
                        //启动追踪
                        if (LinkedPlane == null)
                        {
                            // Without a plane only the start event is raised; no pixels are
                            // sampled and nothing is sent.
                            StartTrackingEvent?.Invoke(m_MavlinkCommandType);
                        }
                        else
                        {
                            StartTrackingEvent?.Invoke(m_MavlinkCommandType);
                            // With a plane the event fires first, then the resolution switches to
                            // type 2. StartTracking runs from the callback, so the screen is
                            // sampled wherever the outer frame sits when the switch chain
                            // completes.
                            DynamicSwitchVideoResolution(2, OpenOrCloseVideoEvent,
                                () => { StartTracking(); });
                        }

                        UpdatePlaneCmdButtonAndText(m_Tracking);
                    }

                    break;
            }
        }

        /// <summary>
        ///     点击退出专属动作按键按钮事件
        /// </summary>
        private void OnQuitButtonClickEvent()
        {
            // A stored true maps to resolution 0 and false to 1, the same mapping
            // RefreshMavlinkCommand uses. Quitting switches back to this value, which was in
            // effect before walking or tracking raised it to 2.
            var targetAheadResolution = GameEntry.Setting.GetBool("VideoResolution", true) ? (byte)0 : (byte)1;
            switch (m_MavlinkCommandType)
            {
                //停止巡线
                case MavlinkCommandType.LineWalking:
                    // Without a plane, quitting only raises the event; no stop command or
                    // resolution change is sent.
                    if (LinkedPlane == null)
                    {
                        QuitSpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    }
                    else
                    {
                        //发送停止巡线指令
                        LinkedManager.LineWalking(10, 0, 0, m_LineColor, 0, null,
                            null);
                        // A null delegate and no callback means the restore switch only shows its
                        // tips; no video event is raised once it completes.
                        DynamicSwitchVideoResolution(targetAheadResolution, null);
                        QuitSpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    }

                    break;
                //停止追踪
                case MavlinkCommandType.TrackingTarget:
                    // The inner frame is set back to white before either branch, so it is reset
                    // whether or not a plane is linked.
                    m_InnerFrameImage.color = Color.white;
                    if (LinkedPlane == null)
                    {
                        QuitSpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    }
                    else
                    {
                        // Function id 3 is the stop code used by every stop path in this class; it
                        // is also what the reply listener's key selector returns from now on.
                        m_TrackTargetFunId = 3;
                        //发送停止追踪标准帧
                        LinkedManager.ColorTrackTarget(m_TrackTargetFunId, 0, 0,
                            null, 0, 0, 0, 0);
                        DynamicSwitchVideoResolution(targetAheadResolution, null);
                        QuitSpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    }

                    break;
                case MavlinkCommandType.Calibration:
                    // The crosshair position is saved as truncated integers, so (12.7, -3.4) is
                    // stored as 12 and -3.
                    var pos = m_CrossImage.rectTransform.anchoredPosition;
                    GameEntry.Setting.SetInt("CrossImageRectX", (int)pos.x);
                    GameEntry.Setting.SetInt("CrossImageRectY", (int)pos.y);
                    QuitSpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    break;
                default:
                    // Flip and any other type need no stop command and only raise the event.
                    QuitSpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    break;
            }

            //反初始化
            m_LinkWalking = false;
            // These resets run after the event for every motion type. The motion type itself and
            // m_CurrentResolutionType are left unchanged here.
            m_Tracking = false;
            m_TrackTargetFunId = 3;
            m_ColorTrackData = null;
            m_TipsText.text = null;
            m_TouchBeginPosition = m_TouchEndPosition = null;
            m_FlipDuration = 0;
        }

        /// <summary>
        ///     检测当前高度和电量是否正常
        /// </summary>
        private bool IsPilotHeightAndBatteryNormal(short normalMinHeight = 100, short normalMaxHeight = 300, short minHeight = 100, short maxHeight = 300)
        {
            //高度小于1米或者大于3米时提示
            if (GameEntry.DroneMgr.IsPilotAbnormalTOFAltitude(normalMinHeight, normalMaxHeight))
            {
                // Only the altitude test through IsPilotAbnormalTOFAltitude is made; the battery
                // is not read. The tip's closure returns true once at least 2.5 seconds have
                // passed since time0.
                DateTime time0 = DateTime.Now;
                // Heights are divided by 100 for the message, so the arguments 50 and 300 from the
                // button handler are formatted as 0.5 and 3.
                float min = minHeight / 100f;
                float max = maxHeight / 100f;
                var message = string.Format(GameEntry.Localization.GetString("50025"), min, max);
                GameEntry.ShowMessageMgr.ShowTip(message, () =>
                {
                    var time1 = DateTime.Now;
                    return (time1 - time0).TotalSeconds >= 2.5d;
                }, TipItem.TipsLevel.Normal);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        ///     分辨率动态切换
        /// </summary>
        /// <param name="type">分辨率类型【0:低分辨率/1:飞行高度1米/2:飞行高度7米】</param>
        /// <param name="openOrCloseVideoDelegate">打开或关闭视频后续处理函数</param>
        /// <param name="lineOrTrackCallback">专属指令回调函数</param>
        private void DynamicSwitchVideoResolution(byte type, OpenOrCloseVideoDelegate openOrCloseVideoDelegate,
            Action lineOrTrackCallback = null)
        {
            //当前分辨率没有改变直接返回
            if (m_CurrentResolutionType == type)
            {
                // If the requested type equals the cached type, nothing is sent and the callback
                // runs immediately. The video delegate is not raised in this case.
                lineOrTrackCallback?.Invoke();
                return;
            }

            // The cache is updated before any ack arrives, so a failed switch still leaves the new
            // type cached, and a repeat request for it returns early.
            m_CurrentResolutionType = type;
            if (type == 2)
            {
                // Type 2 gets one tip before sending; types 0 and 1 get a different tip below.
                // Both close after 2.5 seconds.
                DateTime flyingTime0 = DateTime.Now;
                //飞行高度7米需要应答
                var message = GameEntry.Localization.GetString("50103");
                GameEntry.ShowMessageMgr.ShowTip(message, () =>
                {
                    DateTime flyingTime1 = DateTime.Now;
                    return (flyingTime1 - flyingTime0).TotalSeconds >= 2.5d;
                }, TipItem.TipsLevel.Normal);
            }

            //0和1需要发送第二阶段确认地磁特效已到位
            if (type == 0 || type == 1)
            {
                DateTime magnetTime0 = DateTime.Now;
                var message = GameEntry.Localization.GetString("50105");
                GameEntry.ShowMessageMgr.ShowTip(message, () =>
                {
                    DateTime magnetTime1 = DateTime.Now;
                    return (magnetTime1 - magnetTime0).TotalSeconds >= 2.5d;
                }, TipItem.TipsLevel.Normal);
            }

            // First stage of the switch. A non-zero result shows a failure tip for type 2 only,
            // then still raises the video delegate and runs the callback. The caller's walking or
            // tracking command therefore goes out even when the switch failed.
            LinkedManager.SwitchVideoResolution(type, m_PlaneAckListener, ack =>
            {
                var time = DateTime.Now;
                if (ack.result != 0)
                {
                    if (type == 2)
                    {
                        //飞行高度7米应答失败提示
                        var message = GameEntry.Localization.GetString("50104");
                        GameEntry.ShowMessageMgr.ShowTip(message, () =>
                        {
                            DateTime time1 = DateTime.Now;
                            return (time1 - time).TotalSeconds >= 2.5d;
                        }, TipItem.TipsLevel.Normal);
                    }

                    //发送专属动作函数标记
                    openOrCloseVideoDelegate?.Invoke(m_MavlinkCommandType);
                    lineOrTrackCallback?.Invoke();
                    return;
                }

                //第二阶段发送确认地磁特效切分辨率
                LinkedManager.SwitchVideoResolution(type, m_PlaneAckListener, ack1 =>
                {
                    //应答失败提示
                    if (ack1.result != 0)
                    {
                        // The second stage, sent only after a zero first-stage result, repeats the
                        // same request and handles failure the same way: tip for type 2, then
                        // delegate and callback.
                        if (type == 2)
                        {
                            //飞行高度7米应答失败提示
                            var message = GameEntry.Localization.GetString("50104");
                            GameEntry.ShowMessageMgr.ShowTip(message, () =>
                            {
                                DateTime time11 = DateTime.Now;
                                return (time11 - time).TotalSeconds >= 2.5d;
                            }, TipItem.TipsLevel.Normal);
                        }

                        //发送专属动作函数标记
                        openOrCloseVideoDelegate?.Invoke(m_MavlinkCommandType);
                        lineOrTrackCallback?.Invoke();
                        return;
                    }

                    //进入地磁飞行切换分辨率
                    DateTime magnetTime0 = DateTime.Now;
                    // On success of both stages a final tip is shown before the delegate and
                    // callback run. This is the only path where both stages returned zero.
                    var magnetMessage = GameEntry.Localization.GetString("90036");
                    GameEntry.ShowMessageMgr.ShowTip(magnetMessage, () =>
                    {
                        DateTime magnetTime1 = DateTime.Now;
                        return (magnetTime1 - magnetTime0).TotalSeconds >= 2.5d;
                    }, TipItem.TipsLevel.Normal);
                    //发送专属动作函数标记
                    openOrCloseVideoDelegate?.Invoke(m_MavlinkCommandType);
                    // The callback is invoked exactly once on each of the three exit paths of the
                    // chain: first-stage failure, second-stage failure and success.
                    lineOrTrackCallback?.Invoke();
                });

            });
        }

        /// <summary>
        ///     初始化专属动作面板
        /// </summary>
        public void Initialize()
        {
            // FormationCommand serves as the neutral type. With it, the calibration and flip
            // checks in Update return early, the outline check returns because the outer frame is
            // hidden, and the low-battery switch matches no case.
            m_LinkWalking = false;
            m_StopCommandWhenLowBattery = false;
            m_Tracking = false;
            //专属动作类型置空
            m_MavlinkCommandType = MavlinkCommandType.FormationCommand;
            m_ColorTrackData = null;
            //限制框不允许相应触摸
            m_LimitFrameImage.raycastTarget = false;
            // The limit and outer frames are hidden here; RefreshMavlinkCommand shows them again
            // per motion type.
            m_LimitFrameImage.gameObject.SetActive(false);
            m_OuterFrameImage.gameObject.SetActive(false);
            //LED颜色切换只支持单架飞机操作
            m_LineColorSwitchButton.gameObject.SetActive(false);
            m_LineColor = 255;
            m_LineColorSwitchButton.image.overrideSprite = m_LineWhiteSprite;
            m_InnerFrameImage.color = Color.white;
            m_TipsText.text = null;
            // With the neutral type this call hits the default case, so the play button sprite is
            // left as it was.
            UpdatePlaneCmdButtonAndText(false);
            // The cached resolution becomes 0 regardless of the stored setting;
            // RefreshMavlinkCommand reads the setting again.
            m_CurrentResolutionType = 0;
            m_TouchBeginPosition = m_TouchEndPosition = null;
            m_FlipDuration = 0;
            // Because the type is not Flip, this scales all four arrows to zero, hiding them.
            ShowArrowImageByFlipDirection(FlipDirection.None);
        }

        /// <summary>
        ///     刷新专属动作指令
        /// </summary>
        /// <param name="mavlinkCommandType">飞机专属动作类型</param>
        public void RefreshMavlinkCommand(MavlinkCommandType mavlinkCommandType)
        {
            // Calling this activates the panel if needed, which also triggers OnEnable and creates
            // the reply listeners.
            if (base.gameObject.activeSelf == false)
            {
                base.gameObject.SetActive(true);
            }

            //专属动作类型通过编队飞行进入专属动作时存储
            m_MavlinkCommandType = mavlinkCommandType;
            // Clearing this flag lets the low-battery stop and dialog fire again for the new
            // session.
            m_StopCommandWhenLowBattery = false;
            UpdatePlaneCmdButtonAndText(false);

            //颜色追踪对应的外部框可见
            m_OuterFrameImage.gameObject.SetActive(mavlinkCommandType == MavlinkCommandType.TrackingTarget);
            // The outer frame is shown only for tracking. The limit frame is shown for tracking,
            // calibration and flip: it bounds the tracking frame, the crosshair or the swipe area.
            m_LimitFrameImage.gameObject.SetActive(mavlinkCommandType == MavlinkCommandType.TrackingTarget ||
                                                   mavlinkCommandType == MavlinkCommandType.Calibration || mavlinkCommandType == MavlinkCommandType.Flip);
            //LED颜色切换只支持单架飞机操作
            m_LineColorSwitchButton.gameObject.SetActive(mavlinkCommandType == MavlinkCommandType.LineWalking);
            m_LineColor = 255;
            m_LineColorSwitchButton.image.overrideSprite = m_LineWhiteSprite;
            // Flip uses the dotted frame and every other type the solid one.
            m_LimitFrameImage.overrideSprite = mavlinkCommandType == MavlinkCommandType.Flip ? m_DottedFrameSprite : m_SolidFrameSprite;
            //重置方框位置
            m_OuterFrameImage.rectTransform.anchoredPosition = new Vector2(0, 0);
            m_InnerFrameImage.rectTransform.sizeDelta = m_InnerFrameSizeDelta;
            m_InnerFrameImage.color = Color.white;
            //设置当前分辨率类型
            var defaultResolutionType = GameEntry.Setting.GetBool("VideoResolution", true);
            // Reads the same setting as OnQuitButtonClickEvent, so the cache matches the
            // resolution quitting later restores.
            m_CurrentResolutionType = defaultResolutionType ? (byte)0 : (byte)1;
            // Five slots each, indexed by a touch's fingerId in GetFlipDirectionOnAndroidOriOS.
            m_TouchBeginPosition = new Vector2[5];
            m_TouchEndPosition = new Vector2[5];
            // Starting at the full 3 seconds means the first flip is not throttled, since
            // FlipByDirection limits only while the timer is below 3.
            m_FlipDuration = m_FlipDefaultDuration;
            // Arrows get scale one only when the type is Flip; otherwise they stay hidden at scale
            // zero.
            ShowArrowImageByFlipDirection(FlipDirection.None);
            // The canvas size is used only by the Flip case, to scale the swipe area.
            var canvasSize =
                (base.GetComponentInParent<Canvas>().transform as RectTransform).sizeDelta;

            switch (mavlinkCommandType)
            {
                case MavlinkCommandType.LineWalking:
                    // Line walking uses no limit-frame touches and keeps the play/pause button.
                    m_TipsText.text = GameEntry.Localization.GetString("50020");
                    m_PlayPauseButton.gameObject.SetActive(true);
                    m_LimitFrameImage.raycastTarget = false;
                    break;
                case MavlinkCommandType.TrackingTarget:
                    m_PlayPauseButton.gameObject.SetActive(true);
                    m_TipsText.text = GameEntry.Localization.GetString("50020");
                    m_LimitFrameImage.raycastTarget = false;
                    //追踪目标缩放
                    m_LimitFrameImage.rectTransform.anchoredPosition3D = new Vector3(0f, 0f, 0f);
                    m_LimitFrameImage.rectTransform.anchorMin =
                        Vector2.one * 0.5f; //主要是RectTransform.pivot确定参考点的位置，RectTransform.anchoredPosition参考点相对于Anchor的偏移坐标位置
                    m_LimitFrameImage.rectTransform.anchorMax = Vector2.one * 0.5f;
                    //限制框调整
                    var resolution0 = Screen.currentResolution;
                    var isNotch =
                        Application.platform == RuntimePlatform.Android ||
                        Application.platform == RuntimePlatform.IPhonePlayer;
                    m_LimitFrameImage.rectTransform.sizeDelta = isNotch
                        ? Screen.safeArea.size
                        : new Vector2(resolution0.width, resolution0.height);
                    break;
                case MavlinkCommandType.Calibration:
                    m_PlayPauseButton.gameObject.SetActive(false);
                    // Calibration hides play/pause, since only quitting, which saves the
                    // crosshair, ends it.
                    m_TipsText.text = GameEntry.Localization.GetString("50022");
                    m_LimitFrameImage.rectTransform.anchoredPosition3D = new Vector3(0f, 0f, 0f);
                    m_LimitFrameImage.rectTransform.anchorMin = Vector2.one * 0.5f;
                    m_LimitFrameImage.rectTransform.anchorMax = Vector2.one * 0.5f;
                    // Frame side = two crosshair diameters in pixels plus a crosshair unit, both
                    // divided by Screen.height/1080. Example: dpi 254 gives 100 px for 1 cm,
                    // height 1080 gives scale 1, and the setting true picks 50, so the side is
                    // 100*2 + 50 = 250.
                    var crossCaliberMM = 1f; //准星直径1cm
                    var crossCaliberPixel = Screen.dpi / 2.54f * crossCaliberMM;
                    var scaleHeight = Screen.height / 1080f;
                    //无人机准星，小动画，根据两种准星尺寸设计
                    var droneCrossSizeUnitPixel = GameEntry.Setting.GetBool("DroneCrossType", true) ? 50 : 75; 
                    var limitFrameSize = crossCaliberPixel * 2 / scaleHeight + droneCrossSizeUnitPixel / scaleHeight;
                    m_LimitFrameImage.rectTransform.sizeDelta = new Vector2(limitFrameSize, limitFrameSize);
                    // The frame must receive raycasts because UpdateCrossImagePosition accepts
                    // only clicks whose hit object is this frame.
                    m_LimitFrameImage.raycastTarget = true;
                    break;
                case MavlinkCommandType.Flip:
                    m_PlayPauseButton.gameObject.SetActive(false);
                    m_TipsText.text = null;
                    // The swipe area is 600x400 in a 1920x1080 reference, scaled to the canvas. A
                    // 960x540 canvas gives ratios of 2 on both axes and a 300x200 frame.
                    var scaleHeight1 = 1080f / canvasSize.y;
                    var scaleWidth1 = 1920f / canvasSize.x;
                    var limitFrameSizeWidth = 600 / scaleWidth1;
                    var limitFrameSizeHeight = 400 / scaleHeight1;
                    m_LimitFrameImage.rectTransform.anchoredPosition3D = new Vector3(0f, 0f, 0f);
                    m_LimitFrameImage.rectTransform.anchorMin = Vector2.one * 0.5f;
                    m_LimitFrameImage.rectTransform.anchorMax = Vector2.one * 0.5f;
                    m_LimitFrameImage.rectTransform.sizeDelta =
                        new Vector2(limitFrameSizeWidth, limitFrameSizeHeight);
                    // Raycasts are enabled for flip as well; touches are tested against this
                    // rectangle in GetFlipDirectionOnAndroidOriOS.
                    m_LimitFrameImage.raycastTarget = true;
                    break;
                default:
                    // Other types keep the play/pause button and clear the tip.
                    m_PlayPauseButton.gameObject.SetActive(true);
                    m_TipsText.text = null;
                    break;
            }
        }

        /// <summary>
        ///     飞机状态改变时反初始化
        /// </summary>
        public void Shutdown()
        {
            // Shutdown clears sampled data, the cached resolution, the touch arrays and the flip
            // timer, and kills any running arrow animation. The motion type and flags are left
            // unchanged.
            m_ColorTrackData = null;
            m_CurrentResolutionType = 0;
            m_TouchBeginPosition = m_TouchEndPosition = null;
            m_FlipDuration = 0;
            m_Sequence?.Kill();
            m_Sequence = null;
        }

        #region 状态检测

        /// <summary>
        ///     无人机低电量量强制退出所有状态
        /// </summary>
        private void StopCommandWhenLowBattery()
        {
            //低于1%发送停止指令
            if (GameEntry.DroneMgr.IsPilotLowBattery(1) == false || m_StopCommandWhenLowBattery)
            {
                // Returns unless the pilot reports low battery at threshold 1 and no stop has been
                // sent yet this session.
                return;
            }

            // Set before the switch, so other motion types also mark the stop as done even though
            // they send nothing.
            m_StopCommandWhenLowBattery = true; //防止多次实例化弹框
            switch (m_MavlinkCommandType)
            {
                // The stop command, code 10, goes out immediately, before the user sees the
                // dialog. Confirming then runs the quit handler, which sends stop again, restores
                // resolution and raises the quit event.
                case MavlinkCommandType.LineWalking:
                    //直接发送指令
                    LinkedManager.LineWalking(10, 0, 0, m_LineColor, 0, null, null);
                    GameEntry.UI.OpenDialog(new DialogParams
                    {
                        Mode = 1,
                        Title = GameEntry.Localization.GetString("50023"),
                        Message = string.Format(GameEntry.Localization.GetString("50024"), 1),
                        ConfirmText = GameEntry.Localization.GetString("90002"),
                        OnClickConfirm = delegate (object userData) { OnQuitButtonClickEvent(); }
                    });
                    break;
                // Tracking sends the stop function id 3 directly, then shows the same dialog with
                // the same quit-on-confirm path.
                case MavlinkCommandType.TrackingTarget:
                    //直接发送指令
                    LinkedManager.ColorTrackTarget(3, 0, 0, null, 0, 0, 0, 0);
                    GameEntry.UI.OpenDialog(new DialogParams
                    {
                        Mode = 1,
                        Title = GameEntry.Localization.GetString("50023"),
                        Message = string.Format(GameEntry.Localization.GetString("50024"), 1),
                        ConfirmText = GameEntry.Localization.GetString("90002"),
                        OnClickConfirm = delegate (object userData) { OnQuitButtonClickEvent(); }
                    });
                    break;
            }
        }

        #endregion

        #region 准星图片移动检测

        /// <summary>
        ///     更新准星图片位置
        /// </summary>
        private void UpdateCrossImagePosition()
        {
            // The crosshair is movable only during calibration.
            if (m_MavlinkCommandType != MavlinkCommandType.Calibration)
            {
                return;
            }

            // Reacts only on the frame the button goes down; holding or dragging does not move the
            // crosshair.
            if (Input.GetMouseButtonDown(0))
            {
                var pos = Input.mousePosition;
                var clickedHash = InputUtility.GetClickedGameObjectHashCode();
                var limitFrameImageObjHash = m_LimitFrameImage.gameObject.GetHashCode();
                var playPauseButtonHash = m_PlayPauseButton.gameObject.GetHashCode();
                var quitButton = m_QuitButton.gameObject.GetHashCode();
                var isPlayPauseButtonChildren = InputUtility.CheckClickedIsChildren(m_PlayPauseButton.gameObject, clickedHash);
                var isQuitButtonChildren = InputUtility.CheckClickedIsChildren(m_QuitButton.gameObject, clickedHash);
                // A click counts only if the hit object is exactly the limit frame. Clicks on its
                // children, on the buttons or on anything else are ignored.
                if ((clickedHash != limitFrameImageObjHash || clickedHash == playPauseButtonHash || clickedHash == quitButton ||
                     isPlayPauseButtonChildren || isQuitButtonChildren))
                {
                    return;
                }

                //物理像素=密度*逻辑尺寸【1cm】
                var crossCaliberMM = 1f; //直径1cm
                // The crosshair centre is clamped to a square of plus or minus 1 cm in screen
                // pixels around the limit frame's centre. With dpi 254 and centre x 960, x is
                // clamped to 860..1060.
                var crossCaliberPixel = Screen.dpi / 2.54f * crossCaliberMM;
                var centerPos = m_LimitFrameImage.transform.position; //准星中心由限制框位置决定
                //限制框的正方形四个点坐标
                var left = centerPos.x - crossCaliberPixel;
                var right = centerPos.x + crossCaliberPixel;
                var top = centerPos.y + crossCaliberPixel;
                var bottom = centerPos.y - crossCaliberPixel;
                var minX = Mathf.Min(left, right);
                var maxX = Mathf.Max(left, right);
                var minY = Mathf.Min(top, bottom);
                var maxY = Mathf.Max(top, bottom);
                //限制准星移动范围
                pos.x = Mathf.Clamp(pos.x, minX, maxX);
                pos.y = Mathf.Clamp(pos.y, minY, maxY);
                // The clamped press position becomes the crosshair's position; quitting later
                // saves its anchoredPosition.
                m_CrossImage.transform.position = pos;
            }
        }

        #endregion

        #region 方框图片移动检测

        /// <summary>
        ///     更新外部框选图的位置
        /// </summary>
        private void UpdateOutlineImagePosition()
        {
            //颜色追踪对应的外部框可见
            if (m_OuterFrameImage.gameObject.activeSelf == false || m_Tracking)
            {
                // The outer frame can be placed only while it is visible and tracking is off, so
                // it stays put during tracking except when replies move it.
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                var pos = Input.mousePosition;
                var clickedHash = InputUtility.GetClickedGameObjectHashCode();
                var playPauseButtonHash = m_PlayPauseButton.gameObject.GetHashCode();
                var quitButton = m_QuitButton.gameObject.GetHashCode();
                var isPlayPauseButtonChildren = InputUtility.CheckClickedIsChildren(m_PlayPauseButton.gameObject, clickedHash);
                var isQuitButtonChildren = InputUtility.CheckClickedIsChildren(m_QuitButton.gameObject, clickedHash);
                // Unlike calibration, any click except on the two buttons or their children moves
                // the frame.
                if (clickedHash == playPauseButtonHash || clickedHash == quitButton ||
                    isPlayPauseButtonChildren || isQuitButtonChildren)
                {
                    return;
                }

                // Bounds are the limit frame's edges inset by half the outer frame's size, so the
                // whole frame stays inside. Example: limit centre x 960, width 1920, outer width
                // 160 gives x in 80..1840.
                var targetSize = m_OuterFrameImage.rectTransform.sizeDelta;
                var limitFrameImagePos = m_LimitFrameImage.transform.position;
                var sizeDelta = m_LimitFrameImage.rectTransform.sizeDelta;
                //通过参考点算出左边的坐标
                var leftForBottomTopViewRelativePosition =
                    limitFrameImagePos.x - sizeDelta.x / 2f + targetSize.x / 2f;
                var rightForBottomTopViewRelativePosition =
                    limitFrameImagePos.x + sizeDelta.x / 2f - targetSize.x / 2f;
                var topForBottomTopViewRelativePosition =
                    limitFrameImagePos.y + sizeDelta.y / 2f - targetSize.y / 2f;
                var bottomForBottomTopViewRelativePosition =
                    limitFrameImagePos.y - sizeDelta.y / 2f + targetSize.y / 2f;
                // Min/Max keep the clamp ranges ordered even when the outer frame is larger than
                // the limit frame and the inset edges cross.
                var minX = Mathf.Min(leftForBottomTopViewRelativePosition, rightForBottomTopViewRelativePosition);
                var maxX = Mathf.Max(leftForBottomTopViewRelativePosition, rightForBottomTopViewRelativePosition);
                var minY = Mathf.Min(topForBottomTopViewRelativePosition, bottomForBottomTopViewRelativePosition);
                var maxY = Mathf.Max(topForBottomTopViewRelativePosition, bottomForBottomTopViewRelativePosition);
                //限制追踪方框图移动范围
                pos.x = Mathf.Clamp(pos.x, minX, maxX);
                pos.y = Mathf.Clamp(pos.y, minY, maxY);
                m_OuterFrameImage.transform.position = pos;
            }
        }

        #endregion

        #region 翻滚按键响应

        /// <summary>
        ///     翻滚动作
        /// </summary>
        private void FlipByDirection()
        {
            // Outside flip mode, or with no plane, the timer is held at 3 so flipping is not
            // throttled once both conditions hold.
            if (m_MavlinkCommandType != MavlinkCommandType.Flip || LinkedPlane == null)
            {
                m_FlipDuration = m_FlipDefaultDuration;
                return;
            }

            // While DroneStatus is 8, the timer is held at 0 and input is not read. After leaving
            // that status, 3 seconds must pass before a flip is accepted.
            if (LinkedPlane.DroneStatus == 8)
            {
                //启动电机解除翻滚限制
                m_FlipDuration = 0;
                return;
            }

            //需要翻滚限制
            bool needLimit = m_FlipDuration < m_FlipDefaultDuration;
            if (needLimit)
            {
                m_FlipDuration += Time.deltaTime;
            }

            FlipDirection flipDirection;
            // Editor and Windows use arrow keys; Android and iOS use swipes; any other platform
            // never flips.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                    flipDirection = GetFlipDirectionOnWindows();
                    break;
                case RuntimePlatform.WindowsPlayer:
                    flipDirection = GetFlipDirectionOnWindows();
                    break;
                case RuntimePlatform.Android:
                    flipDirection = GetFlipDirectionOnAndroidOriOS();
                    break;
                case RuntimePlatform.IPhonePlayer:
                    flipDirection = GetFlipDirectionOnAndroidOriOS();
                    break;
                default:
                    flipDirection = FlipDirection.None;
                    break;
            }

            if (flipDirection == FlipDirection.None)
            {
                return;
            }
            //处理用户操作限制
            if (needLimit)
            {
                // A swipe or key press during the cooldown is consumed and only shows a tip that
                // closes after 1 second.
                DateTime time0 = DateTime.Now;
                var message = GameEntry.Localization.GetString("50114");
                GameEntry.ShowMessageMgr.ShowTip(message, () =>
                {
                    DateTime time1 = DateTime.Now;
                    return (time1 - time0).TotalSeconds >= 1d;
                }, TipItem.TipsLevel.Normal);
                return;
            }

            // Each accepted flip restarts the cooldown, so consecutive flips are at least 3
            // seconds apart.
            m_FlipDuration = 0;
            ShowArrowImageByFlipDirection(flipDirection);
            DIRECTION_OF_MOTION motionType;
            switch (flipDirection)
            {
                case FlipDirection.Forward:
                    motionType = DIRECTION_OF_MOTION.DIRECTION_FORWARD;
                    break;
                case FlipDirection.Back:
                    motionType = DIRECTION_OF_MOTION.DIRECTION_BACK;
                    break;
                case FlipDirection.Left:
                    motionType = DIRECTION_OF_MOTION.DIRECTION_LEFT;
                    break;
                case FlipDirection.Right:
                    motionType = DIRECTION_OF_MOTION.DIRECTION_RIGHT;
                    break;
                default:
                    // Unreachable in practice, since None returned earlier; it only satisfies
                    // definite assignment.
                    motionType = DIRECTION_OF_MOTION.DIRECTION_FORWARD;
                    break;
            }

            var planeID = LinkedPlane.PlaneID;
            // The plane's own ID is passed as both ID arguments, in flight mode, with both
            // trailing arguments 0.
            var flipCMD = CommunicationMgr.MavLink.GetFormationCmd_Filp(motionType, FormationCmdMode.Flight,
                planeID, planeID, 0, 0);
            LinkedPlane.TCP_SendML(flipCMD, true);
        }

        /// <summary>
        ///     获取Android和iOS的左右方向
        /// </summary>
        /// <returns>移动方向</returns>
        private FlipDirection GetFlipDirectionOnAndroidOriOS()
        {
            // The swipe threshold is half the frame's shorter side; a 300x200 frame needs a swipe
            // longer than 100.
            var rectSizeDelta = m_LimitFrameImage.rectTransform.sizeDelta;
            var minWHA = Mathf.Min(rectSizeDelta.x, rectSizeDelta.y);
            var minWH = minWHA / 2f;
            if (Input.touchCount > 0)
            {
                for (var i = 0; i < Input.touchCount; i++)
                {
                    var fingerTouch = Input.GetTouch(i);
                    // A touch is considered only while it is inside the limit frame, so a swipe
                    // ending outside never completes.
                    if (RectTransformUtility.RectangleContainsScreenPoint(
                            m_LimitFrameImage.rectTransform, fingerTouch.position))
                    {
                        //限制框判断生效
                        if (fingerTouch.phase == TouchPhase.Began)
                        {
                            //记录触摸位置
                            m_TouchBeginPosition[fingerTouch.fingerId] = fingerTouch.position;
                        }
                        else if (fingerTouch.phase == TouchPhase.Moved ||
                                 fingerTouch.phase == TouchPhase.Ended)
                        {
                            // A zero start means no Began was recorded inside the frame, or the
                            // swipe was already used; the end is cleared so nothing fires.
                            if (m_TouchBeginPosition[fingerTouch.fingerId] == Vector2.zero)
                            {
                                m_TouchEndPosition[fingerTouch.fingerId] = Vector2.zero;
                            }
                            else
                            {
                                //记录滑动结束位置
                                m_TouchEndPosition[fingerTouch.fingerId] = fingerTouch.position;
                                //计算滑动距离
                                Vector2 vect2 = m_TouchEndPosition[fingerTouch.fingerId] -
                                                m_TouchBeginPosition[fingerTouch.fingerId];
                                //判断滑动距离后进行动作指令
                                if (vect2.magnitude > minWH)
                                {
                                    // Both slots are reset after a swipe fires, so one continuous
                                    // swipe triggers at most one flip.
                                    m_TouchBeginPosition[fingerTouch.fingerId] =
                                        m_TouchEndPosition[fingerTouch.fingerId] = Vector2.zero;
                                    //左右比较
                                    if (Mathf.Abs(vect2.x) > Mathf.Abs(vect2.y))
                                    {
                                        if (vect2.x > 0) //右移动
                                        {
                                            return FlipDirection.Right;
                                        }
                                        //左移动
                                        return FlipDirection.Left;
                                    }
                                    //前后比较
                                    if (vect2.y > 0)
                                    {
                                        return FlipDirection.Forward;
                                    }

                                    return FlipDirection.Back;
                                }
                            }
                        }
                    }
                }
            }

            // Returns the first qualifying swipe among all touches; later touches are not examined
            // that frame.
            return FlipDirection.None;
        }


        /// <summary>
        ///     获取windows的左右方向
        /// </summary>
        /// <returns>移动方向</returns>
        private FlipDirection GetFlipDirectionOnWindows()
        {
            //windows按键响应
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // GetKeyDown fires once per press, checked in the order up, down, left, right, so
                // one key wins if several go down together.
                return FlipDirection.Forward;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                return FlipDirection.Back;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                return FlipDirection.Left;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                return FlipDirection.Right;
            }

            return FlipDirection.None;
        }

        /// <summary>
        ///     根据方向显示箭头指示
        /// </summary>
        /// <param name="flipDirection">翻滚方向</param>
        private void ShowArrowImageByFlipDirection(FlipDirection flipDirection)
        {
            var leftArrowImage = m_LeftArrowImage;
            var rightArrowImage = m_RightArrowImage;
            var forwardArrowImage = m_ForwardArrowImage;
            var backArrowImage = m_BackArrowImage;
            // Every call first dims all four arrows to 30% opacity.
            var semiTransparentWhite = new Color(1, 1, 1, 0.3f); //半透明白色
            leftArrowImage.color = semiTransparentWhite;
            rightArrowImage.color = semiTransparentWhite;
            forwardArrowImage.color = semiTransparentWhite;
            backArrowImage.color = semiTransparentWhite;
            // Arrows are scaled to zero outside flip mode; Initialize and RefreshMavlinkCommand
            // rely on this to hide or show them.
            var scale = m_MavlinkCommandType == MavlinkCommandType.Flip ? Vector3.one : Vector3.zero;
            var leftArrowImageRect = m_LeftArrowImage.rectTransform;
            var rightArrowImageRect = m_RightArrowImage.rectTransform;
            forwardArrowImage.rectTransform.localScale = backArrowImage.rectTransform.localScale = rightArrowImageRect.localScale = leftArrowImageRect.localScale = scale;
            if (flipDirection == FlipDirection.None)
            {
                return;
            }

            //播放透明度和缩放的动画
            var arrowImage = flipDirection switch
            {
                FlipDirection.Forward => m_ForwardArrowImage,
                FlipDirection.Back => m_BackArrowImage,
                FlipDirection.Left => m_LeftArrowImage,
                FlipDirection.Right => m_RightArrowImage,
                _ => m_ForwardArrowImage
            };

            // Animation steps: fade to 0.3, then fade to 1 while Join scales the arrow to 1.2,
            // then scale back to 1. Each step takes 0.3 s, so one loop is 0.9 s, and two loops 1.8
            // s.
            arrowImage.color = new Color(1, 1, 1, 0.3f);
            var alpha = 0.3f; //透明度0.3
            var duration = 0.3f; //动画时长
            var loops = 2;

            // Any running sequence is killed first, so a new flip's arrow animation does not
            // overlap the previous one.
            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();
            m_Sequence.Append(arrowImage.DOFade(alpha, duration));
            m_Sequence.Append(arrowImage.DOFade(1f, duration));
            m_Sequence.Join(arrowImage.rectTransform.DOScale(Vector3.one * 1.2f, duration));
            m_Sequence.Append(arrowImage.rectTransform.DOScale(Vector3.one, duration));
            m_Sequence.SetLoops(loops);
            m_Sequence.Play();
            m_Sequence.OnComplete(() =>
            {
                // On completion the arrow returns to the dim, unscaled state the other arrows
                // already have.
                arrowImage.color = new Color(1, 1, 1, 0.3f);
                arrowImage.rectTransform.localScale = Vector3.one;
            });
        }

        #endregion

        #region 开启/关闭追踪指令封装

        /// <summary>
        ///     启动追踪
        /// </summary>
        private void StartTracking()
        {
            // The sampled rectangle is the fixed 160x160 size around the outer frame's position,
            // not the inner frame's current size. A centre of (960, 540) gives x 880, y 460, width
            // 160, height 160.
            var pos = m_OuterFrameImage.transform.position;
            //追踪方框图的坐标 getLeft getRight  getTop getBottom
            var halfWidthInt2 = (int)(m_InnerFrameSizeDelta.x / 2f);
            var halfHeightInt2 = (int)(m_InnerFrameSizeDelta.y / 2f);
            var resLeft = (int)(pos.x - halfWidthInt2);
            var resBottom = (int)(pos.y - halfHeightInt2);
            var resRight = (int)(pos.x + halfWidthInt2);
            var resTop = (int)(pos.y + halfHeightInt2);
            Rect rect = new Rect(resLeft, resBottom, resRight - resLeft, resTop - resBottom);
            StartCoroutine(GetTargetTexture(rect, (int)m_InnerFrameSizeDelta.x,
                (int)m_InnerFrameSizeDelta.y));
        }

        /// <summary>
        ///     获取目标颜色数据
        /// </summary>
        /// <param name="rect">追踪方框位置</param>
        /// <param name="width">有效宽度</param>
        /// <param name="height">有效高度</param>
        /// <returns>目标颜色数据</returns>
        private IEnumerator GetTargetTexture(Rect rect, int width, int height)
        {
            m_ColorTrackData = null;
            // Waiting for end of frame lets ReadPixels read the fully rendered frame instead of a
            // partly drawn one.
            yield return new WaitForEndOfFrame();
            // Exits only when both sizes are below 1; the class always passes 160 for each.
            if (width < 1 && height < 1)
            {
                yield break;
            }

            // ReadPixels copies the given screen rectangle into the texture at (0,0), then Apply
            // uploads it before sampling.
            Texture2D newTexture = new Texture2D(width, height, TextureFormat.RGB24, true);
            newTexture.ReadPixels(rect, 0, 0, false);
            newTexture.Apply();
            //像素图重置尺寸，7X7
            var texProCo = ScaleTexture(newTexture, 7, 7);
            // Rows run bottom to top and columns left to right. Each pixel is stored as B, G, R,
            // so pixel (j=2, m=1) starts at byte (1*7+2)*3 = 27.
            m_ColorTrackData = new byte[7 * 7 * 3];
            int byteIndex = 0;
            for (int m = 0; m < 7; m++)
            {
                for (int j = 0; j < 7; j++)
                {
                    var color = texProCo.GetPixel(j, m);
                    // The casts truncate: a channel of 0.5 becomes 127, and 1.0 becomes 255.
                    var b = (byte)(color.b * 255);
                    var g = (byte)(color.g * 255);
                    var r = (byte)(color.r * 255);
                    m_ColorTrackData[byteIndex] = b;
                    m_ColorTrackData[byteIndex + 1] = g;
                    m_ColorTrackData[byteIndex + 2] = r;
                    byteIndex += 3;
                }
            }

            // The track command is sent before listening. It sets m_TrackTargetFunId to 4, and
            // ListenTrackAck then registers under that id.
            UpdateTrackCommand();
            //监听
            ListenTrackAck();
        }


        /// <summary>
        ///     双线性采样缩放纹理
        /// </summary>
        /// <param name="source">源纹理</param>
        /// <param name="targetWidth">目标宽度</param>
        /// <param name="targetHeight">目标高度</param>
        /// <returns>缩放后的纹理</returns>
        private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            // Takes one GetPixelBilinear sample per target pixel at u = j/width and v = i/height.
            // For width 7, u runs 0, 1/7, … 6/7, so sampling starts at the source's lower-left
            // edge.
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
            for (int i = 0; i < result.height; ++i)
            {
                for (int j = 0; j < result.width; ++j)
                {
                    Color newColor = source.GetPixelBilinear((float)j / (float)result.width,
                        (float)i / (float)result.height);
                    result.SetPixel(j, i, newColor);
                }
            }

            // Apply uploads the set pixels; the result has no mipmaps and keeps the source format.
            result.Apply();
            return result;
        }

        /// <summary>
        ///     更新追踪方框图数据信息并发送
        /// </summary>
        private void UpdateTrackCommand()
        {
            //方框图的中心点
            Vector2 pos = m_OuterFrameImage.transform.position;
            // Converts the outer frame centre into a top-left corner in a 1920x1080 reference.
            // Example on a 2400x1080 screen with centre (1200, 540): x = (1200 - 80) / 1.25 = 896,
            // y = (540 + 80) / 1 = 620, top = 1080 - 620 = 460.
            var scaleWidth = Screen.width / 1920f;
            var scaleHeight = Screen.height / 1080f;
            pos.x = (pos.x - m_InnerFrameSizeDelta.x / 2f) / scaleWidth;
            pos.y = (pos.y + m_InnerFrameSizeDelta.y / 2f) / scaleHeight;
            //左上角的坐标起始坐标(目标点在图像左上角)
            var resLeft = pos.x;
            // Screen y grows upward, so subtracting from 1080 gives a top-down coordinate for the
            // corner.
            var resTop = 1080 - pos.y;
            //日志
            Debug.Log(
                $"追踪中心点={pos},widthRatio={scaleWidth},heightRatio={scaleHeight},起始坐标X轴={resLeft},起始坐标Y轴={resTop}");
            //发送颜色信息确定追踪中心点
            m_TrackTargetFunId = 4;
            // Function id 4 carries the 7x7 colour block, the corner and the 160x160 box size.
            LinkedManager.ColorTrackTarget(m_TrackTargetFunId, 7, 7, m_ColorTrackData,
                (uint)resLeft, (uint)resTop, (uint)m_InnerFrameSizeDelta.x, (uint)m_InnerFrameSizeDelta.y);
        }

        /// <summary>
        ///     监听追踪应答信息
        /// </summary>
        private void ListenTrackAck()
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransform canvasRectTransform = canvas.transform as RectTransform;
            // The screen width is normalised to a height of 1080, then reply coordinates in a
            // 640x360 space are scaled up. On a 2400x1080 screen, ratioX is 640/2400, ratioY is
            // 1/3, and halfWidth is 1200.
            float width = Screen.width * 1080 / (float)Screen.height;
            float halfWidth = width / 2;
            float halfHeight = 1080f / 2;
            float ratioX = 640 / width;
            float ratioY = 1 / 3f;
            Color greenColor = new Color(0.5255f, 0.9568f, 0.8706f, 1f); //绿色
            Color redColor = new Color(0.9608f, 0.3333f, 0.3333f, 1f); //红色
            //监听追踪返回指令
            m_ColorTrackTargetRetCmdAckListener.Listen(m_TrackTargetFunId, color_track_target_ret_t =>
            {
                // Replies that arrive after tracking was stopped or quit are ignored.
                if (m_Tracking == false)
                {
                    return;
                }

                //lock_f、在追踪状态	0:丢失目标 1:捕捉到目标,追踪中 2:丢失目标,追踪中
                //锁定画面不在追踪状态和丢失目标
                if (color_track_target_ret_t.rect_x == color_track_target_ret_t.rect_y &&
                    color_track_target_ret_t.rect_w == color_track_target_ret_t.rect_h &&
                    color_track_target_ret_t.rect_x == color_track_target_ret_t.rect_w &&
                    color_track_target_ret_t.rect_x == 0)
                {
                    m_InnerFrameImage.color = redColor;
                    m_TipsText.text = GameEntry.Localization.GetString("50020");
                    return;
                }

                //捕捉到或者追踪中
                m_InnerFrameImage.color = greenColor;
                m_TipsText.text = GameEntry.Localization.GetString("50021");
                //屏幕坐标
                var targetPos = new Vector2(color_track_target_ret_t.rect_x, color_track_target_ret_t.rect_y);
                var targetSize = new Vector2(color_track_target_ret_t.rect_w, color_track_target_ret_t.rect_h);
                //将分辨率从640*360等比例转到1280*720
                var curPosX = targetPos.x / ratioX;
                var curPosY = targetPos.y / ratioY;
                //中心点坐标(1280*720坐标系的)
                var curPos = new Vector2(curPosX - halfWidth, halfHeight - curPosY);
                //目标框的大小转换
                var targetSizeX = targetSize.x / ratioX;
                var targetSizeY = targetSize.y / ratioY;
                var curSize =
                    new Vector2(targetSizeX, targetSizeY);
                //位置影响
                var centerPosX = curPos.x + targetSizeX / 2;
                var centerPosY = curPos.y - targetSizeY / 2;
                var newCurPos = new Vector2(centerPosX, centerPosY);
                // The point is mapped through the canvas transform and back before being assigned
                // as the outer frame's localPosition.
                var world = canvasRectTransform.TransformPoint(newCurPos);
                //世界坐标固定，不受画布影响
                m_OuterFrameImage.transform.localPosition = canvasRectTransform.InverseTransformPoint(world);
                //方块内大小改变
                m_InnerFrameImage.rectTransform.sizeDelta = curSize;
                //日志
                Debug.Log(
                    $"计算前的中心点坐标:{targetPos},大小:{targetSize}\n" +
                    $"计算后的中心点坐标:{newCurPos},大小:{curSize}");
            });
        }
        #endregion
    }
}
