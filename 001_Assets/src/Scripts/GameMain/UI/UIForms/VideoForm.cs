/*
 * Shows the drone's live video beside the web programming page, with a panel of flight telemetry
 * below it. Opening the form needs a WebForm as userData. Device connect and disconnect events
 * then start or stop video decoding through LinkedManager, and the decoder's callbacks set
 * m_VideoPlaying, which hides the refreshing panel. Each frame recomputes the aspect ratio and the
 * status panel height, then rewrites the telemetry texts from the linked plane's latest MAVLink
 * reports. The full screen button toggles m_FullScreen, resizes the video panel and tells the
 * WebForm to hide or restore itself, remembering the page's earlier hidden state.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using MAVLink;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class VideoForm : CustomForm
    {
        /// <summary>
        /// Read afresh on each access, so it becomes null as soon as DroneMgr drops the plane; the
        /// null checks below rely on that.
        /// </summary>
        private LinkedPlane LinkedPlane { get { return GameEntry.DroneMgr.LinkedPlane; } }
        private LinkedManager LinkedManager { get { return GameEntry.DroneMgr.LinkedManager; } }
        /// <summary>
        /// Set from userData in OnOpen and cleared in OnClose; its hidden state is switched when
        /// entering and leaving full screen.
        /// </summary>
        private WebForm m_WebForm = null;

        /// <summary>
        /// Every RectTransform under the form, the form's own included, captured once in OnInit;
        /// DisableOrEnableVideoForm scales these, so children created later are not affected.
        /// </summary>
        private RectTransform[] m_ChildRectTransforms;

        [Header("图传")]
        [SerializeField] private RectTransform m_VideoPanel;                // 图传Panel variable
        private AspectRatioFitter m_AspectRatioFitter;                      // video aspect ratio fitter component.
        [SerializeField] private VideoDecodeSample m_VideoDecodeSample;     // 图传解包脚本

        [Header("刷新面板")]
        [SerializeField] private RectTransform m_RefreshingPanel;           // Refreshoffline panel

        [Header("全屏")]
        [SerializeField] private Button m_FullScreenButton;
        [SerializeField] private Sprite m_FullScreenSprite;
        [SerializeField] private Sprite m_SmallScreenSprite;
        /// <summary>
        /// Set and cleared by the decoder callbacks; while false and a plane is linked, the
        /// refreshing panel shows.
        /// </summary>
        private Boolean m_VideoPlaying = false;
        private Boolean m_FullScreen = false;
        /// <summary>
        /// The WebForm's HideWebForm value, saved before going full screen and handed back when
        /// leaving it.
        /// </summary>
        private Boolean m_HideWebForm = false;

        [Header("飞机状态")]
        [SerializeField] private RectTransform m_StatusPanel;               // 状态显示面板
        [SerializeField][Tooltip("电量")] private Text m_BatteryText;       // 电量
        [SerializeField][Tooltip("当前飞行时间")] private Text m_FlightTimeText;      // 当前飞行时间
        /// <summary>
        /// Seconds pushed in through UpdateFlightTime and split into minutes and seconds by
        /// UpdateStatusTexts.
        /// </summary>
        private float m_CurrentFlyingTime = 0;
        [SerializeField][Tooltip("累计飞行时间")] private Text m_TotalFlightTime;    // 飞机飞行时间
        [SerializeField][Tooltip("温度")] private Text m_TemperatureText;   // 温度
        [Space(3)]
        [SerializeField][Tooltip("X轴速度")] private Text m_VelocityXSpeedText;     // X轴速度
        [SerializeField][Tooltip("Y轴速度")] private Text m_VelocityYSpeedText;     // Y轴速度
        [SerializeField][Tooltip("Z轴速度")] private Text m_VelocityZSpeedText;     // Z轴速度
        [SerializeField][Tooltip("X轴加速度")] private Text m_AccelerateXSpeedText; // X轴加速度
        [SerializeField][Tooltip("Y轴加速度")] private Text m_AccelerateYSpeedText; // Y轴加速度
        [SerializeField][Tooltip("X轴加速度")] private Text m_AccelerateZSpeedText; // Z轴加速度
        [Space(3)]
        [SerializeField][Tooltip("偏航角")] private Text m_YawAngleText;           // 偏航角
        [SerializeField][Tooltip("俯仰角")] private Text m_PitchAngleText;          // 俯仰角
        [SerializeField][Tooltip("翻滚角")] private Text m_RollAngleText;           // 翻滚角
        [SerializeField][Tooltip("TOF高度")] private Text m_TOFText;               // TOF高度
        [SerializeField][Tooltip("相对高度")] private Text m_RelativeAltitudeText;  // 相对高度
        [SerializeField][Tooltip("气压计高度")] private Text m_BarometerText;       // 气压计高度

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            m_ChildRectTransforms = GetComponentsInChildren<RectTransform>();
            m_AspectRatioFitter = m_VideoPanel.GetComponent<AspectRatioFitter>();
            // Clearing first keeps a repeated init from adding a second toggle handler.
            m_FullScreenButton.onClick.RemoveAllListeners();
            m_FullScreenButton.onClick.AddListener(OnFullScreenButtonClickEvent);         
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_WebForm = userData as WebForm;
            // Without a WebForm the form stays open but subscribes to nothing, starts no video and
            // leaves the small-screen layout unapplied.
            if (m_WebForm == null)
            {
                Log.Warning("ProgrammingGame is invalid when open VideoForm.");
                return;
            }
            GameEntry.Event.Subscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);
            GameEntry.Event.Subscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);

            // 默认非全屏显示
            m_HideWebForm = m_WebForm.HideWebForm;
            // The hidden state is captured just before this, because the non-full-screen branch
            // hands it back through DisableOrEnableWebForm with openVideoForm true, which narrows
            // a visible page to its half-screen width.
            UpdateFullScreenButtonAndText(false);

            // The decoder reports play and stop through these, and the refreshing panel follows
            // the result.
            m_VideoDecodeSample.VideoPlayingCallback = () => { m_VideoPlaying = true; };
            m_VideoDecodeSample.VideoStoppedCallback = () => { m_VideoPlaying = false; };
            // Decoding starts here only when a plane is already linked; otherwise
            // OnConnectedDevice starts it later.
            if (LinkedPlane != null)
            {
                LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true);
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // 调整video面板的 aspect ratio fitter
            UpdateAspectRatioFitter();

            // “正在刷新”
            UpdatRefreshingPanel();

            // 更新状态面板
            UpdateStatusTexts();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);
            GameEntry.Event.Unsubscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);

            // Resets the play state and detaches the decoder callbacks, so a late play or stop
            // report no longer changes this form.
            m_VideoPlaying = false;
            m_VideoDecodeSample.VideoPlayingCallback = null;
            m_VideoDecodeSample.VideoStoppedCallback = null;

            // Stops decoding whether or not a plane is linked.
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false);
            m_WebForm = null;
        }


        /// <summary>
        /// 接收到设备连接事件
        /// </summary>
        private void OnConnectedDevice(object sender, GameEventArgs e)
        {
            // 清晰图传
            LinkedManager.SwitchVideoResolution(2);
            // 开启视频解包
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true);
        }

        /// <summary>
        /// 接受到设备断开连接事件
        /// </summary>
        private void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            DisConnectedDeviceEventArgs ne = e as DisConnectedDeviceEventArgs;
            // Acts only when no plane is linked any more and the disconnected device carries the
            // SN recorded as the last disconnected plane; a disconnect from any other device is
            // ignored.
            if (LinkedPlane != null || GameEntry.DroneMgr.DisconnectedPlaneSN != ne.NetDevice.SN)
            {
                return;
            }
            Debug.Log(string.Format("单机编程图传界面设备断连事件,上一次连接的飞机的SN码:{0},断连设备的SN码:{1}! {2:HH:mm:ss:fff}",
                GameEntry.DroneMgr.DisconnectedPlaneSN, ne.NetDevice.SN, DateTime.Now));
            // 关闭视频解包
            LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false);
        }


        /// <summary>
        /// 更新视频显示组件
        /// </summary>
        private void UpdateAspectRatioFitter()
        {
            // Recomputed every frame so a resolution or orientation change is picked up; at
            // 1920x1080, for example, the ratio is 1.778.
            m_AspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            m_AspectRatioFitter.aspectRatio = Screen.width * 1f / Screen.height;
            // 以480的视频宽度算出视频高度，状态面板占用剩余的高度
            Vector2 size = new Vector2(480, 480 * (1f / m_AspectRatioFitter.aspectRatio));

            // With that ratio a 480-wide video is 270 tall, so the status panel gets 1080 - 270 =
            // 810 units of height and an anchored y of 405, half its height.
            Vector2 statusSizeDelta = m_StatusPanel.sizeDelta;
            Vector2 statusAnchoredPosition = m_StatusPanel.anchoredPosition;
            float screenHeight = 1080f;
            statusSizeDelta.y = screenHeight - size.y;
            m_StatusPanel.sizeDelta = statusSizeDelta;
            statusAnchoredPosition.y = statusSizeDelta.y / 2f;
            m_StatusPanel.anchoredPosition = statusAnchoredPosition;
        }

        private void UpdatRefreshingPanel()
        {
            // Zero scale hides the panel while leaving it active; it shows only when a plane is
            // linked and no frame is playing yet, as between connecting and the decoder's play
            // report.
            m_RefreshingPanel.localScale = m_VideoPlaying || LinkedPlane == null ? Vector3.zero : Vector3.one;
        }

        private void UpdateStatusTexts()
        {
            // In full screen the status panel is inactive, so its texts keep their last values.
            if (m_FullScreen)
            {
                return;
            }
            // These stay zero when no plane is linked, so the panel then reads 0%, 0min0s, 0.00h
            // and so on.
            int min = 0;
            int second = 0;
            byte battery_volumn = 0;
            sbyte temperature = 0;
            float flight_time = 0;
            float vel_x = 0, vel_y = 0, vel_z = 0;
            float accx = 0, accy = 0, accz = 0;
            float yaw = 0, pitch = 0, roll = 0, distance = 0, z = 0, baro_alt = 0;
            if (LinkedPlane != null)
            {
                // A missing NetDevice gives default structs, so every field reads as zero instead
                // of throwing.
                mavlink_report_stats_t stats= LinkedPlane.NetDevice?.t207 ?? new mavlink_report_stats_t();
                mavlink_report_flight_data_t flightData = LinkedPlane.NetDevice?.t206 ?? new mavlink_report_flight_data_t();
                battery_volumn = stats.battery_volumn;
                // Both casts truncate; 125.7 seconds, for example, gives 2 min and 5 s.
                min = (int)(m_CurrentFlyingTime / 60f);
                second = (int)(m_CurrentFlyingTime % 60f);
                // The raw flight_time is divided by 1000 * 1000 * 3600, so 7,200,000,000 shows as
                // 2.00h.
                flight_time = (float)(stats.flight_time * 1f / 1000f / 1000 / 3600);
                temperature = stats.temperature;
                
                // Motion and attitude fields are divided by 100, so a raw yaw of 4512 shows as
                // 45.12°; baro_alt further down is shown as received.
                vel_x = flightData.vel_x / 100.0f;
                vel_y = flightData.vel_y / 100.0f;
                vel_z = flightData.vel_z / 100.0f;
                accx = flightData.accx / 100.0f;
                accy = flightData.accy / 100.0f;
                accz = flightData.accz / 100.0f;
                yaw = flightData.yaw / 100.0f;
                pitch = flightData.pitch / 100.0f;
                roll = flightData.roll / 100.0f;
                distance = flightData.distance / 100.0f;
                z = flightData.z / 100.0f;
                baro_alt = flightData.baro_alt;
            }
            m_BatteryText.text = string.Format("{0}%", battery_volumn);
            m_FlightTimeText.text = string.Format("{0}min{1}s", min, second);
            m_TotalFlightTime.text = string.Format("{0:F2}h", flight_time);
            m_TemperatureText.text = string.Format("{0}℃", temperature);

            m_VelocityXSpeedText.text = string.Format("{0:F2}", vel_x);
            m_VelocityYSpeedText.text = string.Format("{0:F2}", vel_y);
            m_VelocityZSpeedText.text = string.Format("{0:F2}", vel_z);
            m_AccelerateXSpeedText.text = string.Format("{0:F2}", accx);
            m_AccelerateYSpeedText.text = string.Format("{0:F2}", accy);
            m_AccelerateZSpeedText.text = string.Format("{0:F2}", accz);

            m_YawAngleText.text = string.Format("{0:F2}°", yaw);
            m_PitchAngleText.text = string.Format("{0:F2}°", pitch);
            m_RollAngleText.text = string.Format("{0:F2}°", roll);
            m_TOFText.text = string.Format("{0:F2}", distance);
            m_RelativeAltitudeText.text = string.Format("{0:F2}", z);
            m_BarometerText.text = string.Format("{0:F2}", baro_alt);
        }


        private void OnFullScreenButtonClickEvent()
        {
            UpdateFullScreenButtonAndText(!m_FullScreen);
        }

        /// <summary>
        /// 切换全屏按钮
        /// </summary>
        /// <param name="fullScreen">是否显示全屏</param>
        private void UpdateFullScreenButtonAndText(bool fullScreen)
        {
            // m_FullScreen also stops UpdateStatusTexts, and while it is true the button shows the
            // small-screen sprite.
            m_FullScreen = fullScreen;
            m_StatusPanel.gameObject.SetActive(!fullScreen);
            m_FullScreenButton.image.overrideSprite = m_FullScreen ? m_SmallScreenSprite : m_FullScreenSprite;

            // Holds the ratio last set by UpdateAspectRatioFitter, or the component's own value
            // before the first update.
            float aspectRatio = m_AspectRatioFitter.aspectRatio;
            if (fullScreen)
            {
                // VideoPanel左侧锚点的位置(SafeArea基本可以代表屏幕宽度)
                float safeAreaWidth = m_SafeAreaPanel.rect.width;
                // In full screen the panel spans the safe area width and is anchored half that
                // width to the left.
                m_VideoPanel.anchoredPosition = new Vector2(-safeAreaWidth / 2, 0);
                m_VideoPanel.sizeDelta = new Vector2(safeAreaWidth, safeAreaWidth * aspectRatio);
                // Saves whether the page was hidden, then hides it with openVideoForm true, so
                // leaving full screen can restore it.
                if (m_WebForm)
                {
                    m_HideWebForm = m_WebForm.HideWebForm;
                    m_WebForm.DisableOrEnableWebForm(true, true);
                }
                return;
            }

            // Restores the saved hidden state; openVideoForm stays true, so a visible page keeps
            // its half-screen width beside the 480-wide video.
            if (m_WebForm)
            {
                m_WebForm.DisableOrEnableWebForm(m_HideWebForm, true);
            }
            // -480 / 2 is integer arithmetic giving -240, which matches the 480 video width used
            // in UpdateAspectRatioFitter.
            m_VideoPanel.anchoredPosition = new Vector2(-480 / 2, 0);
            m_VideoPanel.sizeDelta = new Vector2(480, 480 * aspectRatio);
        }

        /// <summary>
        /// 更新飞行时间
        /// </summary>
        public void UpdateFlightTime(float flyingTime)
        {
            // Only stored here; the shown minutes and seconds change on the next OnUpdate.
            m_CurrentFlyingTime = flyingTime;
        }

        /// <summary>
        /// 禁用或启用VideoForm
        /// </summary>
        public void DisableOrEnableVideoForm(Boolean fullScreen)
        {
            // True collapses every cached RectTransform to zero scale and false restores unit
            // scale; the form stays active, so OnUpdate keeps running.
            Vector3 scale = fullScreen ? Vector3.zero : Vector3.one;
            for (int i = 0; i < m_ChildRectTransforms.Length; i++)
            {
                m_ChildRectTransforms[i].localScale = scale;
            }
        }
    }
}
