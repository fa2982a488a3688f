/*
 * Runs the on-screen cockpit for one linked drone. Each frame OnUpdate reads LinkedPlane to
 * refresh the speed, height, status, battery, WiFi and connection displays, and turns touch,
 * keyboard or mouse input into one MAVLink manual-control message. A background task started in
 * InitPilotForm sends that message over UDP every 50 ms until OnClose cancels it. Take-off is a
 * hold gesture that fills a bar, tracked with three timestamps; landing is a short tap plus a
 * confirm dialog; paddle locking needs a slider dragged to its end. Video failures run a
 * close-then-reopen cycle through two flags. The fire, QR code, return and HP handlers are empty
 * virtual hooks here.
 */
using com.zalbevia.f09.ar;
using com.zalbevia.f09.arModule;
using DG.Tweening;
using Modules.RealMachine;
using GameFramework;
using GameFramework.Event;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// Every piece of drone state is read through the LinkedPlane property, so nearly every path
    /// first checks it for null, and a null LinkedPlane is treated as disconnected.
    /// </summary>
    public class PilotForm : UGuiForm
    {
        /// <summary>
        /// Full HP value that InitPilotForm passes to UpdateHpVolume each time the form opens.
        /// </summary>
        protected readonly short m_FullHpVolume = 300;

        /// <summary>
        /// 发射/二维码按钮的点击、按压/放开事件的间隔时长
        /// </summary>
        private readonly float m_ClickEventSeconds = 0.3f;

        /// <summary>
        /// 两次点击事件所需的时间区间,在秒钟内,当前FillAmount大于0时不会再次触发
        /// </summary>
        private readonly float m_DelaySeconds = 0.2f;

        /// <summary>
        /// 按压事件持续时长
        /// </summary>
        private readonly float m_MaxPressSeconds = 1f;

        /// <summary>
        /// 两次点击事件所需的时间区间,当前FillAmount小于0时将于此秒后停止,并且不会触发
        /// </summary>
        private readonly float m_MaxClickSeconds = 3f;

        /// <summary>
        /// Battery fill colours picked by UpdatePowerImageSprite: green at 50 or above, yellow from
        /// 30 to 49, red below 30.
        /// </summary>
        protected UnityEngine.Color m_GreenPowerColor = new Color(134f / 255f, 244f / 255f, 222f / 255f, 1f);
        protected UnityEngine.Color m_YellowPowerColor = new Color(1f, 198f / 255f, 60f / 255f, 1f);
        protected UnityEngine.Color m_RedPowerColor = new Color(245f / 255f, 85f / 255f, 85f / 255f, 1f);
        /// <summary>
        /// Shared between threads. The stick update methods write its x, y, z and r fields on the
        /// main thread, and UpdateStickMavlinkMsg sends the whole struct from a background task
        /// every 50 ms.
        /// </summary>
        protected MAVLink.mavlink_manual_control_t m_ManualControlMsg;

        /// <summary>
        /// Reused for every camera-angle command; UpdateCameraRelativeAngle overwrites each field
        /// it sends before every send.
        /// </summary>
        protected MAVLink.mavlink_plane_command_t m_CameraControlMsg;

        /// <summary>
        /// 测试功能区
        /// </summary>
        [Header("仅供测试")]
        [SerializeField]
        protected RectTransform m_TestFunctionPanel;

        [SerializeField]
        protected Text m_StickValueTestText;

        /// <summary>
        /// 返回按钮和图传背景
        /// </summary>
        [Header("返回按钮和图传背景")]
        [SerializeField]
        protected Button m_ReturnButton;

        [SerializeField]
        protected VideoDecodeSample m_VideoDecodeSample;

        [SerializeField]
        protected Image m_VideoMaskImage;

        /// <summary>
        /// With m_VideoStopped this drives the retry cycle in ReopenVideoWhenVideoStopped. An error
        /// first requests a close, the close callback sets m_VideoStopped, and the stopped flag
        /// then requests a reopen.
        /// </summary>
        protected bool m_VideoPlayError;
        protected bool m_VideoStopped;
        /// <summary>
        /// Killed and cleared by both InitPilotForm and OnClose, so no tween survives from one
        /// session of the form to the next.
        /// </summary>
        protected Tween m_VideoStoppedTween;


        /// <summary>
        /// 飞机状态 - 速度、高度、飞行状态
        /// </summary>
        [Header("飞机状态信息")]
        [SerializeField]
        Text m_SpeedText;

        [SerializeField]
        Text m_HeightText;

        [SerializeField]
        Text m_FlyText;

        /// <summary>
        /// 右上角状态区
        /// </summary>
        [Header("设备状态")]
        [SerializeField]
        protected Button m_StatusButton;

        [SerializeField]
        protected Sprite m_ConnectedSprite;

        [SerializeField]
        protected Sprite m_DisconnectedSprite;

        /// <summary>
        /// 飞机电量
        /// </summary>
        [Header("飞机电量")]
        [SerializeField]
        Image m_PowerBackground;
        [SerializeField]
        protected Image m_PowerImage;

        [SerializeField]
        protected Text m_PowerText;

        /// <summary>
        /// WiFi
        /// </summary>
        [Header("WiFi")]
        [SerializeField]
        Button m_WiFiButton;

        [SerializeField]
        Sprite m_WiFiOnSprite;

        [SerializeField]
        Sprite m_WiFiOffSprite;

        /// <summary>
        /// 连接指引
        /// </summary>
        [Header("连接指引")]
        [SerializeField]
        protected Button m_ConnectButton;

        /// <summary>
        /// 设置
        /// </summary>
        [Header("设置")]
        [SerializeField]
        protected Button m_SettingButton;

        /// <summary>
        /// 右边相机的上下旋转背景(仅在纵向滑动时显示)
        /// </summary>
        [Header("相机角度控制区")]
        [SerializeField]
        protected GameObject m_CameraRotationGroup;
        [SerializeField]
        ScrollRect m_CameraScrollRect;

        /// <summary>
        /// 上次结束拖拽的y轴位置
        /// </summary>
        float m_LastPoint;

        /// <summary>
        /// 起飞/相册/高阶功能按钮背景
        /// </summary>
        [Header("起飞/相册/高阶功能按钮背景")]
        [SerializeField]
        protected RectTransform m_VerticalLayoutBgRect;


        /// <summary>
        /// 起飞/降落区
        /// </summary>
        [Header("起飞/降落按钮")]
        [SerializeField]
        protected Button m_TakeOffButton;

        [SerializeField]
        protected Sprite m_TakeOffSprite;

        [SerializeField]
        protected Sprite m_LandSprite;

        /// <summary>
        /// True when a linked plane's status is neither Locked nor MotorsRunningIdle, and
        /// recomputed each frame. It selects the land sprite, lets a short tap open the landing
        /// dialog, hides the take-off progress bar, and blocks the firmware stick combination when
        /// true.
        /// </summary>
        protected bool m_Flying;

        /// <summary>
        /// 点按降落按钮的时间点
        /// </summary>
        DateTime m_ClickEventDateTime;

        /// <summary>
        /// 进度条起飞按钮按下的时间
        /// </summary>
        DateTime m_PressDateTime;

        /// <summary>
        /// 进度条起飞按钮点击的时间
        /// </summary>
        DateTime m_ClickDateTime;

        /// <summary>
        /// 锁桨区
        /// </summary>
        [Header("飞机桨叶锁桨")]
        [SerializeField]
        protected Button m_LockButton;

        [SerializeField]
        protected CustomSlider m_LockSlider;

        /// <summary>
        /// Set by the lock button. While it is true, RefreshLockSliderValues keeps requesting the
        /// warning tip, and the tip callback clears it.
        /// </summary>
        protected bool m_LockedPaddle;

        /// <summary>
        /// 一键起飞-进度条区
        /// </summary>
        [Header("起飞进度条")]
        [SerializeField]
        protected RectTransform m_TakeOffProgressPanel;

        [SerializeField]
        protected Image m_TakeOffProgressImage;

        /// <summary>
        /// 准星
        /// </summary>
        [Header("准星")]
        [SerializeField]
        protected Image m_CrossImage;

        [SerializeField]
        protected Sprite m_CircleCrossSprite;

        [SerializeField]
        protected Sprite m_RectangleCrossSprite;


        /// <summary>
        /// 发射/二维码区
        /// </summary>
        [Header("发射/二维码按钮")]
        [SerializeField]
        protected Button m_LeftFireButton;

        [SerializeField]
        protected Button m_RightFireButton;

        [SerializeField]
        protected Button m_LeftQRCodeButton;

        [SerializeField]
        protected Button m_RightQRCodeButton;

        /// <summary>
        /// 技能
        /// </summary>
        [Header("技能")]
        [SerializeField]
        protected Button m_Skill01Button;

        [SerializeField]
        protected Button m_Skill02Button;

        [SerializeField]
        protected Button m_Skill03Button;

        [SerializeField]
        protected Button m_Skill04Button;

        /// <summary>
        /// 血量
        /// </summary>
        [Header("血量")]
        [SerializeField]
        protected RectTransform m_PlayerInfoRectTransform;
        [SerializeField]
        protected Image m_DamageImage;
        [SerializeField]
        protected Image m_HpVolumeImage;
        [SerializeField]
        protected Text m_HpVolumeText;

        /// <summary>
        /// Reset to zero by InitDamageImage, together with the damage and respawn tweens.
        /// </summary>
        protected float m_DamageTime;
        /// <summary>
        /// Fade tween for the damage overlay. It is killed before each new hit, so repeated hits
        /// restart the fade instead of stacking.
        /// </summary>
        protected Tween m_DamageTween;
        protected Tween m_RespawnTween;
        protected int m_HpSliderValue = 300;


        /// <summary>
        /// 摇杆方向箭头
        /// </summary>
        [Header("左右摇杆方向图标(数组内图标顺序: 前、后、左转、右转、上、下、左、右)")]
        [SerializeField]
        private Sprite[] m_StickSprites;

        [Header("左右摇杆")]
        [SerializeField]
        protected IOnScreenStick m_LeftStick;
        [SerializeField]
        protected Image[] m_LeftStickImages;
        [SerializeField]
        protected IOnScreenStick m_RightStick;
        [SerializeField]
        protected Image[] m_RightStickImages;
        /// <summary>
        /// Four sprites per stick, built in OnInit from m_StickSprites and indexed in parallel with
        /// m_LeftStickImages and m_RightStickImages.
        /// </summary>
        Sprite[] m_JapaneseStickSprites01;
        Sprite[] m_JapaneseStickSprites02;
        Sprite[] m_AmericanStickSprites01;
        Sprite[] m_AmericanStickSprites02;
        /// <summary>
        /// Read from the DroneControlMode setting each frame. It decides whether each stick's
        /// vertical axis feeds the x or the z field of the manual-control message.
        /// </summary>
        protected bool m_UseJapaneseHand;
        /// <summary>
        /// Read from the ControlDevice setting on reveal. In mouse mode the mouse buttons also fire
        /// and scan, and only WASD drives a stick.
        /// </summary>
        protected bool m_UseMouseDevice;
        /// <summary>
        /// Latest values reported by the sticks' onValueChanged events. RefreshStickValue turns
        /// them into message fields, and the background loop reads them for the firmware
        /// combination and the debug string.
        /// </summary>
        private Vector2 m_LeftStickValue, m_RightStickValue;
        /// <summary>
        /// Set by CheckPressDown when a press was clamped at the stick's inner boundary;
        /// CheckDragging consumes the flag to skip the first move after such a press.
        /// </summary>
        bool m_LeftLimit, m_RightLimit;

        /// <summary>
        /// Single PointerEventData reused for raycasts and for forwarding drags and releases to the
        /// sticks. It is created in InitPointerEventDataAndRatio and dropped in OnClose.
        /// </summary>
        PointerEventData m_EventData;
        /// <summary>
        /// Canvas 画布的高度
        /// </summary>
        float m_CanvasHeight;
        /// <summary>
        /// Canvas units per screen pixel, computed against a 1080-unit reference height.
        /// </summary>
        float m_WidthRatio;
        float m_HeightRatio;
        /// <summary>
        /// Horizontal centre of the canvas in canvas units; new touches left of it belong to the
        /// left stick. On a 2400x1080 screen it is 1200.
        /// </summary>
        float m_Middle;

        /// <summary>
        /// 默认在X轴上距离中线的距离
        /// </summary>
        readonly float m_DefaultPoint = 227;

        /// <summary>
        /// 小于的微小浮动值
        /// </summary>
        readonly float m_StationaryMinValue = 20;
        
        /// <summary>
        /// 允许移动的绝对值 
        /// </summary>
        readonly float m_BoundaryMinValue = 69;

        /// <summary>
        /// Screen position where the current left-stick press began. CheckDragging measures jitter
        /// from it and zeroes it once a real drag starts.
        /// </summary>
        Vector2 m_LeftAnchoredPosition = Vector2.zero;
        Vector2 m_RightAnchoredPosition = Vector2.zero;
        /// <summary>
        /// Holds at most one finger per side, because UpdateTouchIndex only adds when the
        /// dictionary is empty. Only the keys are used, to find that finger's current Touch each
        /// frame.
        /// </summary>
        private readonly Dictionary<int, Touch> m_LeftTouchDict = new();
        private readonly Dictionary<int, Touch> m_RightTouchDict = new();
        /// <summary>
        /// Debug text of both stick values and the message fields. The background loop writes it
        /// and the test panel shows it.
        /// </summary>
        protected string m_StickTestValue;
        /// <summary>
        /// Home positions the sticks return to on release. They are set from custom settings and
        /// then shifted for the safe area on reveal.
        /// </summary>
        private Vector2 m_LeftStickAnchoredPosition, m_RightStickAnchoredPosition;

        /// <summary>
        /// 取消令牌源
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;


        /// <summary>
        /// 相机角度上下微调
        /// </summary>
        [Header("相机角度上下微调")]
        [SerializeField]
        protected RectTransform m_LeftLoopUpOrDownBgRect;
        [SerializeField]
        protected LongPressButton m_LeftLookUpButton;
        [SerializeField]
        protected LongPressButton m_LeftLookDownButton;
        [SerializeField]
        protected RectTransform m_RightLoopUpOrDownBgRect;
        [SerializeField]
        protected LongPressButton m_RightLookUpButton;
        [SerializeField]
        protected LongPressButton m_RightLookDownButton;

        /// <summary>
        /// All drone access goes through GameEntry.DroneMgr; this form holds no connection of its
        /// own.
        /// </summary>
        protected DroneManager DroneManager
        {
            get
            {
                return GameEntry.DroneMgr;
            }
        }

        /// <summary>
        /// Null when no plane is linked, and callers treat null as disconnected. The property is
        /// re-read on each access rather than cached.
        /// </summary>
        protected LinkedPlane LinkedPlane
        {
            get
            {
                return DroneManager.LinkedPlane;
            }
        }
        protected string LastLinkedPlaneSN
        {
            get
            {
                return DroneManager.DisconnectedPlaneSN;
            }
        }
        /// <summary>
        /// Used to send the take-off, landing, lock and video open/close requests.
        /// </summary>
        protected LinkedManager LinkedManager
        {
            get
            {
                return DroneManager.LinkedManager;
            }
        }

        /// <summary>
        /// Runs once when the form is created. It splits the direction sprites into per-stick sets
        /// and wires every control, so m_StickSprites must hold at least eight entries.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Japanese mode gives the left stick forward, back and the two turns, and the right
            // stick up, down and sideways. American mode swaps the vertical sprites between
            // sticks, matching how UpdateLeftStick and UpdateRightStick swap the x and z fields.
            m_JapaneseStickSprites01 = new Sprite[] { m_StickSprites[0], m_StickSprites[1], m_StickSprites[2], m_StickSprites[3] };
            m_JapaneseStickSprites02 = new Sprite[] { m_StickSprites[4], m_StickSprites[5], m_StickSprites[6], m_StickSprites[7] };
            m_AmericanStickSprites01 = new Sprite[] { m_StickSprites[4], m_StickSprites[5], m_StickSprites[2], m_StickSprites[3] };
            m_AmericanStickSprites02 = new Sprite[] { m_StickSprites[0], m_StickSprites[1], m_StickSprites[6], m_StickSprites[7] };

            InitButtonsAndSliders();
        }

        /// <summary>
        /// The three subscriptions made here are undone in OnClose. InitPilotForm then resets
        /// per-session state and starts the background send loop.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            GameEntry.Event.Subscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);
            GameEntry.Event.Subscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);
            GameEntry.Event.Subscribe(LoadingProgressEventArgs.EventId, OnLoadingProgressEventArgs);

            InitPilotForm();
        }

        /// <summary>
        /// Runs every frame. RefreshStickValue rebuilds the manual-control message from the latest
        /// stick values, and the background task sends it on its own 50 ms schedule.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            ShowOrHideHpVolume();
            ShowOrHideCrossImage();
            UpdateCrossImageSprite();
            UpdateLeftStickAndRightStickSprite();
            UpdateWiFiButtonSprite();
            UpdateCameraScrollRectContentPosition();
            RefreshStickValue();

            // While disconnected the video mask is forced to opaque white. While connected its
            // colour is left as OnLoadingProgressEventArgs last set it.
            var connected = LinkedPlane != null;
            var color = connected ? m_VideoMaskImage.color : new Color(1f, 1f, 1f, 1f);
            m_VideoMaskImage.color = color;

            // 飞机状态信息
            UpdatePilotSpeedHeightAndFlyStatus();

            // 起飞/降落按钮
            UpdateTakeOffButtonSpriteByDroneStatus(connected);

            // 右上角状态区
            UpdateStatusButtonSprite(connected);

            // 飞机电量
            UpdatePowerImageSprite(connected);

            // 更新起飞按钮的进度条
            UpdateTakeOffProgressWhenPressTakeOffButton();

            // 当键盘/鼠标设备时
            UpdateKeyboardMouseDeviceInput();

            // 当图传关闭后尝试再次打开
            ReopenVideoWhenVideoStopped();

            // 获取当前触摸点索引
            UpdateTouchIndexAndCheckTouchPhase();

            // 显示或隐藏仅供开发测试区域
            ShowOrHideTestFunctionPanel();

            // 锁桨
            RefreshLockSliderValues();
        }

        /// <summary>
        /// UpdateSettingsOnReveal must run first. It restores the stick positions from custom
        /// settings, and the safe-area step then offsets those fresh values, so repeated reveals do
        /// not add up.
        /// </summary>
        protected override void OnReveal()
        {
            base.OnReveal();
            UpdateSettingsOnReveal();
            InitStickAnchoredPositionOnAndroidOriOS();
        }

        /// <summary>
        /// Cancelling and then dropping the token source ends the background send loop, which stops
        /// when the source is either cancelled or null.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);
            GameEntry.Event.Unsubscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);
            GameEntry.Event.Unsubscribe(LoadingProgressEventArgs.EventId, OnLoadingProgressEventArgs);
            m_EventData = null;
            m_Flying = m_VideoPlayError = m_VideoStopped = false;
            m_VideoStoppedTween?.Kill();
            m_VideoStoppedTween = null;
            m_CancellationTokenSource?.Cancel();
            m_CancellationTokenSource = null;

            // Stops any damage fade still running so it does not carry into the next opening.
            InitDamageImage();
        }

        /// <summary>
        /// Fires a success LoadingProgressEventArgs with this form as sender;
        /// OnLoadingProgressEventArgs receives it and clears the video mask.
        /// </summary>
        protected virtual void LoadedVideoSuccessCallback()
        {
            var ne = LoadingProgressEventArgs.Create(true);
            GameEntry.Event.Fire(this, ne);
        }

        protected virtual void LoadedVideoFailureCallback()
        {
            var ne = LoadingProgressEventArgs.Create(false);
            GameEntry.Event.Fire(this, ne);
        }

        /// <summary>
        /// Empty here; the subscription in OnOpen routes device-connected events to overrides.
        /// </summary>
        protected virtual void OnConnectedDevice(object sender, GameEventArgs e)
        {
        }

        protected virtual void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
        }

        /// <summary>
        /// Accepts the event only from a sender whose type derives directly from PilotForm or is
        /// ARGameManager; other senders return early. Success makes the video mask transparent, and
        /// failure makes it opaque white.
        /// </summary>
        protected virtual void OnLoadingProgressEventArgs(object sender, GameEventArgs e)
        {
            var senderType = sender.GetType();
            if (senderType.BaseType != typeof(PilotForm) && senderType != typeof(ARGameManager))
            {
                return;
            }

            var ne = e as LoadingProgressEventArgs;
            UnityEngine.Debug.LogFormat("监测图传打开的结果事件,ne.LoadedSuccess={0}! {1:HH:mm:ss}", ne.LoadedSuccess, DateTime.Now);
            if (ne.LoadedSuccess)
            {
                m_VideoMaskImage.color = new Color(1f, 1f, 1f, 0f);
            }
            else
            {
                m_VideoMaskImage.color = new Color(1f, 1f, 1f, 1f);
            }
        }

        /// <summary>
        /// Resets per-session state every time the form opens. The lock slider starts at 0.14, the
        /// same floor RefreshLockSliderValues clamps to, and the button shows the take-off sprite
        /// until the first update.
        /// </summary>
        protected virtual void InitPilotForm()
        {
            m_VideoPlayError = m_VideoStopped = false;
            m_VideoStoppedTween?.Kill();
            m_VideoStoppedTween = null;

            m_CameraScrollRect.content.localPosition = Vector3.zero;
            m_LastPoint = 0;

            m_LockedPaddle = false;
            m_LockSlider.gameObject.SetActive(false);
            m_LockSlider.value = 0.14f;

            UpdateTakeOffButtonSpriteByDroneStatus(false);

            m_TakeOffProgressPanel.gameObject.SetActive(false);

            InitDamageImage();
            UpdateHpVolume(m_FullHpVolume);

            // Must come before the background loop and any touch handling, since both read
            // m_EventData and the ratio fields.
            InitPointerEventDataAndRatio();
            m_CancellationTokenSource = new CancellationTokenSource();
            // Runs UpdateStickMavlinkMsg off the main thread. The token given to Task.Run only
            // keeps the task from starting; the loop itself stops by polling
            // m_CancellationTokenSource.
            Task.Run(UpdateStickMavlinkMsg, m_CancellationTokenSource.Token);
        }

        /// <summary>
        /// 初始化Button和Slider控件
        /// </summary>
        protected virtual void InitButtonsAndSliders()
        {
            // 返回
            m_ReturnButton.onClick.RemoveAllListeners();
            // Leaving is blocked by an information dialog while a linked plane is in any status
            // other than Locked, MotorsRunningIdle or AutoFlying. With no plane linked, or in one
            // of those states, OnReturnButtonClickEvent runs.
            m_ReturnButton.onClick.AddListener(() =>
            {
                if (LinkedPlane != null)
                {
                    if (LinkedPlane.DroneStatus != (byte)DroneStatusEnum.Locked && LinkedPlane.DroneStatus != (byte)DroneStatusEnum.MotorsRunningIdle && LinkedPlane.DroneStatus != (byte)DroneStatusEnum.AutoFlying)
                    {
                        GameEntry.UI.OpenDialog(new DialogParams()
                        {
                            Mode = 1,
                            Title = GameEntry.Localization.GetString("20015"),
                            Message = GameEntry.Localization.GetString("90025"),
                            ConfirmText = GameEntry.Localization.GetString("20052")
                        });
                        return;
                    }
                }


                OnReturnButtonClickEvent();
            });

            // 右上角状态区
            m_StatusButton.onClick.RemoveAllListeners();
            m_StatusButton.onClick.AddListener(OnStatusButtonClickEvent);

            // WiFi
            m_WiFiButton.onClick.RemoveAllListeners();
            m_WiFiButton.onClick.AddListener(OnWiFiButtonClickEvent);

            // 连接指引
            m_ConnectButton.onClick.RemoveAllListeners();
            m_ConnectButton.onClick.AddListener(OnConnectButtonClickEvent);

            // 设置
            m_SettingButton.onClick.RemoveAllListeners();
            m_SettingButton.onClick.AddListener(OnSettingButtonClickEvent);

            // Only drag start and drag end are handled. The vertical distance between them becomes
            // one relative camera command, however long the drag lasts.
            m_CameraScrollRect.AddEventTriggerEvent(EventTriggerType.BeginDrag, e => OnCameraScrollRectBeginDrag((PointerEventData)e));
            m_CameraScrollRect.AddEventTriggerEvent(EventTriggerType.EndDrag, e => OnCameraScrollRectEndDrag((PointerEventData)e));

            // 起飞/降落区
            m_TakeOffButton.AddEventTriggerEvent(EventTriggerType.PointerDown, OnTakeOffButtonPointerDown);
            // Take-off and landing share this button. Pointer down and up drive the
            // hold-to-take-off bar and the tap-to-land check, and losing selection cancels both.
            m_TakeOffButton.AddEventTriggerEvent(EventTriggerType.PointerUp, OnTakeOffButtonPointerUp);
            m_TakeOffButton.AddEventTriggerEvent(EventTriggerType.Deselect, OnTakeOffButtonPointerDeselect);

            // 锁桨
            m_LockButton.onClick.RemoveAllListeners();
            m_LockButton.onClick.AddListener(OnLockButtonClickEvent);

            // 发射按钮区
            m_LeftFireButton.onClick.RemoveAllListeners();
            m_LeftFireButton.onClick.AddListener(OnFireButtonClickEvent);

            m_RightFireButton.onClick.RemoveAllListeners();
            m_RightFireButton.onClick.AddListener(OnFireButtonClickEvent);

            // 二维码按钮区
            if (m_LeftQRCodeButton != null)
            {
                // The QR buttons may be absent from the layout, so they are null-checked here and
                // wherever their colours change.
                m_LeftQRCodeButton.onClick.RemoveAllListeners();
                m_LeftQRCodeButton.onClick.AddListener(OnQRCodeButtonClickEvent);
            }
            if (m_RightQRCodeButton != null)
            {
                m_RightQRCodeButton.onClick.RemoveAllListeners();
                m_RightQRCodeButton.onClick.AddListener(OnQRCodeButtonClickEvent);
            }

            // 技能
            m_Skill01Button.onClick.RemoveAllListeners();
            m_Skill01Button.onClick.AddListener(OnSkill01ButtonClickEvent);

            m_Skill02Button.onClick.RemoveAllListeners();
            m_Skill02Button.onClick.AddListener(OnSkill02ButtonClickEvent);

            m_Skill03Button.onClick.RemoveAllListeners();
            m_Skill03Button.onClick.AddListener(OnSkill03ButtonClickEvent);

            m_Skill04Button.onClick.RemoveAllListeners();
            m_Skill04Button.onClick.AddListener(OnSkill04ButtonClickEvent);

            // 左右摇杆
            m_LeftStick.onValueChanged += value => m_LeftStickValue = value;
            // The sticks only store their values here; conversion into the message happens each
            // frame in RefreshStickValue.
            m_RightStick.onValueChanged += value => m_RightStickValue = value;

            // 绕Y轴左右微调控制区
            m_LeftLookUpButton.onClick.RemoveAllListeners();
            m_LeftLookUpButton.onClick.AddListener(OnLeftLookUpButtonClickEvent);

            m_LeftLookDownButton.onClick.RemoveAllListeners();
            m_LeftLookDownButton.onClick.AddListener(OnLeftLookDownButtonClickEvent);

            m_RightLookUpButton.onClick.RemoveAllListeners();
            m_RightLookUpButton.onClick.AddListener(OnRightLookUpButtonClickEvent);

            m_RightLookDownButton.onClick.RemoveAllListeners();
            m_RightLookDownButton.onClick.AddListener(OnRightLookDownButtonClickEvent);
        }

        /// <summary>
        /// Kills both tweens and hides the damage overlay. It runs on open and close so a fade in
        /// progress does not carry over.
        /// </summary>
        private void InitDamageImage()
        {
            m_DamageTime = 0;
            m_DamageTween?.Kill();
            m_DamageTween = null;
            m_RespawnTween?.Kill();
            m_RespawnTween = null;
            m_DamageImage.color = new Color(1f, 1f, 1f, 0f);
        }

        #region 控件点击事件
        protected virtual void OnReturnButtonClickEvent()
        {

        }

        /// <summary>
        /// Passes the linked plane's NetDevice, or null when none is linked. The button is also
        /// non-interactable while disconnected.
        /// </summary>
        protected void OnStatusButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SignalStrengthForm, LinkedPlane?.NetDevice);
        }

        private void OnWiFiButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        protected void OnConnectButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SandTableForm, null);
        }

        protected void OnSettingButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SettingsForm, null);
        }

        /// <summary>
        /// Called from pointer up for a short tap. It does nothing unless m_Flying, and then sends
        /// Land only after the dialog is confirmed.
        /// </summary>
        protected void OnTakeOffButtonClickEvent()
        {
            if (!m_Flying)
            {
                return;
            }

            GameEntry.UI.OpenDialog(new DialogParams()
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("90040"),
                Message = GameEntry.Localization.GetString("90041"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = delegate
                {
                    LinkedManager.Land(FormationCmdMode.Flight);
                },
            });
        }

        /// <summary>
        /// A press sets two deadlines. A release before m_ClickEventDateTime (0.3 s) counts as a
        /// tap, and the bar starts filling only after m_PressDateTime (0.2 s). Clearing
        /// m_ClickDateTime cancels the hide timer left by an earlier release.
        /// </summary>
        private void OnTakeOffButtonPointerDown(BaseEventData baseEventData)
        {
            m_ClickEventDateTime = DateTime.Now.AddSeconds(m_ClickEventSeconds);
            m_PressDateTime = DateTime.Now.AddSeconds(m_DelaySeconds);
            m_ClickDateTime = default;
            m_TakeOffProgressPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// span is zero or negative when the release comes within 0.3 s of the press, which counts
        /// as a tap. Example: press at 0.00 s and release at 0.25 s gives span -0.05 s, so the
        /// landing dialog opens if flying.
        /// </summary>
        private void OnTakeOffButtonPointerUp(BaseEventData baseEventData)
        {
            TimeSpan span = DateTime.Now - m_ClickEventDateTime;
            if (span.TotalSeconds <= 0)
            {
                OnTakeOffButtonClickEvent();
            }

            // 防止进度条一直读着
            m_PressDateTime = m_ClickEventDateTime = default;
            // Starts the post-release timer. UpdateTakeOffProgressWhenPressTakeOffButton then
            // hides the panel on the next frame if the bar had begun filling, or after 3 s if it
            // had not.
            m_ClickDateTime = DateTime.Now;
        }
        /// <summary>
        /// Losing selection clears all three timestamps at once, which drops any pending take-off,
        /// and hides the panel immediately.
        /// </summary>
        private void OnTakeOffButtonPointerDeselect(BaseEventData baseEventData)
        {
            // 防止进度条一直读着
            m_ClickDateTime = m_PressDateTime = m_ClickEventDateTime = default;
            m_TakeOffProgressPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only shows the slider. The lock command is sent in RefreshLockSliderValues after the
        /// slider is dragged to its end and released.
        /// </summary>
        protected void OnLockButtonClickEvent()
        {
            m_LockedPaddle = true;
            m_LockSlider.gameObject.SetActive(true);
        }
        protected virtual void OnFireButtonClickEvent()
        { 
        }

        protected virtual void OnQRCodeButtonClickEvent()
        {
        }

        protected void OnSkill01ButtonClickEvent()
        {
        }

        protected void OnSkill02ButtonClickEvent()
        {
        }

        protected void OnSkill03ButtonClickEvent()
        {
        }

        protected void OnSkill04ButtonClickEvent()
        {
        }

        /// <summary>
        /// All four look buttons send the same fixed step of 2; the left and right pairs differ
        /// only in where UpdateSticksPosition places them.
        /// </summary>
        protected void OnLeftLookUpButtonClickEvent()
        {
            UpdateCameraRelativeAngle(2, true);
        }

        protected void OnLeftLookDownButtonClickEvent()
        {
            UpdateCameraRelativeAngle(2, false);
        }

        protected void OnRightLookUpButtonClickEvent()
        {
            UpdateCameraRelativeAngle(2, true);
        }

        protected void OnRightLookDownButtonClickEvent()
        {
            UpdateCameraRelativeAngle(2, false);
        }
        #endregion

        /// <summary>
        /// 更新飞机速度高度飞行状态
        /// </summary>
        private void UpdatePilotSpeedHeightAndFlyStatus()
        {
            // Texts are blanked while disconnected so stale values are not shown.
            if (LinkedPlane == null)
            {
                m_SpeedText.text = null;
                m_HeightText.text = null;
                m_FlyText.text = null;
                return;
            }

            // Each velocity component is divided by 100 to match the m/s label, and the three are
            // combined as a 3D magnitude rounded to one decimal. Example: vel_x 300, vel_y 400 and
            // vel_z 0 give 3, 4 and 0, magnitude 5, shown as V: 5m/s.
            var xv = LinkedPlane.NetDevice.t206.vel_x / 100f;
            var yv = LinkedPlane.NetDevice.t206.vel_y / 100f;
            var zv = LinkedPlane.NetDevice.t206.vel_z / 100f;

            // 目前没有直接的速度,暂时通过勾股定理计算出的地速度
            var vel = Mathf.Round(Mathf.Sqrt(Mathf.Pow(xv, 2) + Mathf.Pow(yv, 2) + Mathf.Pow(zv, 2)) * 10) / 10;
            m_SpeedText.text = string.Format("V: {0}m/s", vel);

            // t206中的z激光高度信息,有时会出现-1的值，当时为无效数据
            var alt = Mathf.Round((LinkedPlane.NetDevice.t206.z / 100f) * 10) / 10f;
            // z is divided by 100 and rounded to one decimal. Example: 1234 becomes 12.34,
            // Round(123.4) is 123, and the text is H: 12.3m.
            m_HeightText.text = string.Format("H: {0}m", alt);

            // Status values not listed leave the text empty.
            m_FlyText.text = LinkedPlane.DroneStatus switch
            {
                (byte)DroneStatusEnum.Locked => GameEntry.Localization.GetString("50209"),
                (byte)DroneStatusEnum.MotorsStarting => GameEntry.Localization.GetString("50210"),
                (byte)DroneStatusEnum.MotorsRunningIdle => GameEntry.Localization.GetString("50211"),
                (byte)DroneStatusEnum.TakingOff => GameEntry.Localization.GetString("50212"),
                (byte)DroneStatusEnum.AutoFlying => GameEntry.Localization.GetString("50213"),
                (byte)DroneStatusEnum.FixedPlaneWarning => GameEntry.Localization.GetString("50214"),
                (byte)DroneStatusEnum.FlyingByPilot => GameEntry.Localization.GetString("50215"),
                (byte)DroneStatusEnum.ReturningHome => GameEntry.Localization.GetString("50216"),
                (byte)DroneStatusEnum.RapidFalling => GameEntry.Localization.GetString("50217"),
                (byte)DroneStatusEnum.ForcedLanding => GameEntry.Localization.GetString("50218"),
                (byte)DroneStatusEnum.BackingToTheCenter => GameEntry.Localization.GetString("50219"),
                _ => null,
            };
        }

        /// <summary>
        /// 根据飞机是否能够飞行状态切换起飞按钮图标
        /// </summary>
        protected void UpdateTakeOffButtonSpriteByDroneStatus(bool connected)
        {
            if (connected)
            {
                // Every status except Locked and MotorsRunningIdle counts as flying, including
                // take-off, returning home and forced landing. When disconnected, m_Flying keeps
                // its last value and only the sprite is forced back to take-off.
                m_Flying = LinkedPlane.DroneStatus != (byte)DroneStatusEnum.Locked && LinkedPlane.DroneStatus != (byte)DroneStatusEnum.MotorsRunningIdle;
                UpdateTakeOffButtonSprite(m_Flying);
            }
            else
            {
                UpdateTakeOffButtonSprite(false);
            }
        }

        protected void UpdateStatusButtonSprite(bool connected)
        {
            // The status button only works while connected, since its handler passes the linked
            // plane's NetDevice.
            m_StatusButton.image.overrideSprite = connected ? m_ConnectedSprite : m_DisconnectedSprite;
            m_StatusButton.interactable = connected;
        }

        protected void UpdatePowerImageSprite(bool connected)
        {
            // While disconnected the fill colour keeps its last value; only the background, fill
            // amount and text are reset.
            if (!connected)
            {
                // 为了检查在线设备是否超出范围,设置电池背景为灰色(但是数值都为0)
                m_PowerBackground.color = new Color(200f / 255f, 200f / 255f, 200f / 255f, 120f / 255);
                m_PowerImage.fillAmount = 0f;
                m_PowerText.text = null;
                return;
            }

            // 已连接时
            m_PowerBackground.color = Color.white;
            byte powerVolume = LinkedPlane.BatteryVolume;
            // BatteryVolume is treated as a percentage. Example: 42 gives fill 0.42, the yellow
            // colour and the text 42.
            m_PowerImage.fillAmount = powerVolume / 100f;

            m_PowerImage.color = powerVolume >= 50 ? m_GreenPowerColor : (powerVolume >= 30 ? m_YellowPowerColor : m_RedPowerColor);
            m_PowerText.text = string.Format("{0}", powerVolume);
        }

        /// <summary>
        /// Runs each frame. When flying, or when the panel is hidden, the bar is zeroed and the
        /// panel hidden, so a take-off can only start from the ground.
        /// </summary>
        protected void UpdateTakeOffProgressWhenPressTakeOffButton()
        {
            if (m_Flying || !m_TakeOffProgressPanel.gameObject.activeSelf)
            {
                m_TakeOffProgressImage.fillAmount = 0f;
                if (m_TakeOffProgressPanel.gameObject.activeSelf)
                {
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                }

                return;
            }

            // While the button is held, fill = (now - pressStart) / 1 s, clamped to 0..1.
            // pressStart lies 0.2 s after the press, so the bar stays empty for 0.2 s and is full
            // after 1.2 s. Example: 0.7 s after the press gives 0.5.
            if (m_PressDateTime != default)
            {
                TimeSpan span = DateTime.Now - m_PressDateTime;
                float fillAmount = Mathf.Clamp((float)span.TotalSeconds / m_MaxPressSeconds, 0, 1);
                m_TakeOffProgressImage.fillAmount = fillAmount;
                // The press time is cleared before anything else, so a full bar triggers the
                // take-off once per hold.
                if (fillAmount >= 1f)
                {
                    m_PressDateTime = default;
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                    if (LinkedPlane != null)
                    {
                        // A pending forced firmware upgrade takes priority and suppresses the
                        // take-off.
                        if (GameEntry.DroneMgr.ForceDownloadAndUpgradePilotFirmware(LinkedPlane))
                        {
                            return;
                        }
                        // A stored m_ARGameMode of 2 sends mode 1, and any other value sends mode
                        // 0. The first argument is always 100.
                        var mode = GameEntry.Setting.GetInt("m_ARGameMode") == 2 ? (short)1 : (short)0;
                        LinkedManager.OneKeyTakeOff(100, mode, FormationCmdMode.Flight);
                    }
                }
            }
            else
            {
                // After release, fillAmount keeps its last value. So the panel hides on the next
                // frame if the bar had begun filling, or after 3 s if it stayed empty. Example: a
                // 0.1 s tap leaves the empty panel visible for 3 s.
                if (m_ClickDateTime != default)
                {
                    TimeSpan span = DateTime.Now - m_ClickDateTime;
                    if (m_TakeOffProgressImage.fillAmount > 0 || span.TotalSeconds >= m_MaxClickSeconds)
                    {
                        m_ClickDateTime = default;
                        m_TakeOffProgressPanel.gameObject.SetActive(false);
                    }
                }
            }
        }

        protected void UpdateTakeOffButtonSprite(bool flying)
        {
            m_TakeOffButton.image.overrideSprite = flying ? m_LandSprite : m_TakeOffSprite;
        }

        /// <summary>
        /// Settings are re-read every frame, so a change made in the settings form shows without
        /// reopening this form.
        /// </summary>
        protected void UpdateCrossImageSprite()
        {
            var crossType = GameEntry.Setting.GetBool("DroneCrossType", true);
            m_CrossImage.overrideSprite = crossType ? m_CircleCrossSprite : m_RectangleCrossSprite;
        }

        protected void UpdateLeftStickAndRightStickSprite()
        {
            // American mode is the default when the setting is missing.
            m_UseJapaneseHand = GameEntry.Setting.GetBool("DroneControlMode", false);

            // m_LeftStickImages sets the loop count, so m_RightStickImages must be at least as
            // long, and neither may exceed the four entries of the sprite sets.
            for (int i = 0; i < m_LeftStickImages.Length; i++)
            {
                if (m_UseJapaneseHand)
                {
                    m_LeftStickImages[i].overrideSprite = m_JapaneseStickSprites01[i];
                    m_RightStickImages[i].overrideSprite = m_JapaneseStickSprites02[i];
                }
                else
                {
                    m_LeftStickImages[i].overrideSprite = m_AmericanStickSprites01[i];
                    m_RightStickImages[i].overrideSprite = m_AmericanStickSprites02[i];
                }
            }
        }

        /// <summary>
        /// Runs on reveal, so stick layout, input device and cross-hair offset edited elsewhere
        /// take effect when this form is shown again.
        /// </summary>
        protected void UpdateSettingsOnReveal()
        {
            UpdateSticksPosition();
            m_UseMouseDevice = GameEntry.Setting.GetBool("ControlDevice", true);

            // CrossImageRectX and CrossImageRectY are stored as integers and used directly as the
            // cross-hair's anchored position.
            var x = GameEntry.Setting.GetInt("CrossImageRectX");
            var y = GameEntry.Setting.GetInt("CrossImageRectY");
            m_CrossImage.rectTransform.anchoredPosition = new Vector2(x, y);
        }

        /// <summary>
        /// Copies the saved layout from CustomSettings onto the look buttons, fire buttons and
        /// sticks. It also records the stick positions as their release home positions.
        /// </summary>
        protected void UpdateSticksPosition()
        {
            var customSettings = GameEntry.ExternalData.CustomSettings;
            m_LeftLoopUpOrDownBgRect.anchoredPosition = new Vector2(customSettings.LeftLookAnchoredPositionX, customSettings.LeftLookAnchoredPositionY);
            m_RightLoopUpOrDownBgRect.anchoredPosition = new Vector2(customSettings.RightLookAnchoredPositionX, customSettings.RightLookAnchoredPositionY);
            (m_LeftFireButton.transform as RectTransform).anchoredPosition = new Vector2(customSettings.LeftFireAnchoredPositionX, customSettings.LeftFireAnchoredPositionY);
            (m_RightFireButton.transform as RectTransform).anchoredPosition = new Vector2(customSettings.RightFireAnchoredPositionX, customSettings.RightFireAnchoredPositionY);
            var leftRect = m_LeftStick.transform as RectTransform;
            m_LeftStickAnchoredPosition = new Vector2(customSettings.LeftStickAnchoredPositionX, customSettings.LeftStickAnchoredPositionY);
            leftRect.anchoredPosition = m_LeftStickAnchoredPosition;
            var rightRect = m_RightStick.transform as RectTransform;
            m_RightStickAnchoredPosition = new Vector2(customSettings.RightStickAnchoredPositionX, customSettings.RightStickAnchoredPositionY);
            rightRect.anchoredPosition = m_RightStickAnchoredPosition;
        }

        /// <summary>
        /// 安卓和iOS刘海屏手机的左右摇杆的颜色位置调整
        /// </summary>
        private void InitStickAnchoredPositionOnAndroidOriOS()
        {
            // Only Android, iPhone and the Windows editor adjust for the safe area; on other
            // platforms the home positions from UpdateSticksPosition stay as they are.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.WindowsEditor)
            {
                return;
            }
            var leftRect = m_LeftStick.transform as RectTransform;
            var rightRect = m_RightStick.transform as RectTransform;
            // The insets are screen-pixel gaps between each screen edge and Screen.safeArea.
            // Because y grows upward, top is the gap above yMax.
            Rect safeRect = Screen.safeArea;

            float left = safeRect.xMin;
            float right = Screen.width - safeRect.xMax;
            float top = Screen.height - safeRect.yMax;
            float bottom = safeRect.yMin;

            // The canvas is treated as 1080 units high, with its width following the aspect ratio.
            // The padding is the canvas width outside the safe area. Example: a 2400x1080 screen
            // with safe x 80..2400 gives canvas width 2400, safe width 2320 and padding 80.
            float canvasWidth = 1080f * Screen.width / Screen.height;
            float canvasHeight = 1080f;
            float singleWidthPadding = safeRect.width / Screen.width * canvasWidth;
            float singleHeightPadding = safeRect.height / Screen.height * canvasHeight;

            float leftOrRightTotalWidthPadding = canvasWidth - singleWidthPadding;
            float topOrBottomTotalHeightPadding = canvasHeight - singleHeightPadding;

            // 左右为黑色
            if ((int)right == 0 && left > 0)
            {
                // Inset on the left only (the (int) cast treats a right inset under one pixel as
                // zero): the left stick moves right by the whole padding, 80 in the example, and
                // the right stick stays put.
                var leftAnchoredPosition = leftRect.anchoredPosition;
                leftAnchoredPosition.x += leftOrRightTotalWidthPadding;
                leftRect.anchoredPosition = leftAnchoredPosition;
            }
            else if ((int)left == 0 && right > 0)
            {
                // Inset on the right only: the left stick's x is reduced by the padding, and the
                // right stick is not moved.
                var leftAnchoredPosition = leftRect.anchoredPosition;
                leftAnchoredPosition.x -= leftOrRightTotalWidthPadding;
                leftRect.anchoredPosition = leftAnchoredPosition;
            }
            else if (left > 0 && right > 0)
            {
                // Insets on both sides: the left stick moves right and the right stick moves left,
                // each by half the padding.
                var spaceOfWidth = leftOrRightTotalWidthPadding / 2;
                var leftAnchoredPosition = leftRect.anchoredPosition;
                var rightAnchoredPosition = rightRect.anchoredPosition;
                leftAnchoredPosition.x += spaceOfWidth;
                rightAnchoredPosition.x -= spaceOfWidth;
                leftRect.anchoredPosition = leftAnchoredPosition;
                rightRect.anchoredPosition = rightAnchoredPosition;
            }

            // 上下为黑色
            if ((int)bottom == 0 && top > 0)
            {
                // Inset at the top only: both sticks move down by the vertical padding.
                var leftAnchoredPosition = leftRect.anchoredPosition;
                var rightAnchoredPosition = rightRect.anchoredPosition;
                leftAnchoredPosition.y -= topOrBottomTotalHeightPadding;
                rightAnchoredPosition.y -= topOrBottomTotalHeightPadding;
                leftRect.anchoredPosition = leftAnchoredPosition;
                rightRect.anchoredPosition = rightAnchoredPosition;
            }
            else if ((int)top == 0 && bottom > 0)
            {
                // Inset at the bottom only: both sticks move up by the vertical padding.
                var leftAnchoredPosition = leftRect.anchoredPosition;
                var rightAnchoredPosition = rightRect.anchoredPosition;
                leftAnchoredPosition.y += topOrBottomTotalHeightPadding;
                rightAnchoredPosition.y += topOrBottomTotalHeightPadding;
                leftRect.anchoredPosition = leftAnchoredPosition;
                rightRect.anchoredPosition = rightAnchoredPosition;
            }
            else if (top > 0 && bottom > 0)
            {
                // Insets at top and bottom: both sticks move up by half the vertical padding.
                var spaceOfHeight = topOrBottomTotalHeightPadding / 2;
                var leftAnchoredPosition = leftRect.anchoredPosition;
                var rightAnchoredPosition = rightRect.anchoredPosition;
                leftAnchoredPosition.y += spaceOfHeight;
                rightAnchoredPosition.y += spaceOfHeight;
                leftRect.anchoredPosition = leftAnchoredPosition;
                rightRect.anchoredPosition = rightAnchoredPosition;
            }

            // The adjusted positions become the home positions that StickPressUp restores.
            m_LeftStickAnchoredPosition = leftRect.anchoredPosition;
            m_RightStickAnchoredPosition = rightRect.anchoredPosition;
        }

        /// <summary>
        /// Toggles only when the setting differs from the current state, so SetActive is not called
        /// every frame.
        /// </summary>
        protected virtual void ShowOrHideHpVolume()
        {
            var hpVolume = GameEntry.Setting.GetBool("ShowHpVolume", true);
            if (m_PlayerInfoRectTransform.gameObject.activeSelf != hpVolume)
            {
                m_PlayerInfoRectTransform.gameObject.SetActive(hpVolume);
            }
        }

        private void ShowOrHideCrossImage()
        {
            // On AerialForm the cross-hair stays hidden whatever the ShowCross setting is.
            var isPilotForm = GameEntry.Setting.GetBool("ShowCross", true) && this is not AerialForm;
            if (m_CrossImage.gameObject.activeSelf != isPilotForm)
            {
                m_CrossImage.gameObject.SetActive(isPilotForm);
            }
        }

        /// <summary>
        /// Sends a formation RGB command with fixed colour bytes and a fast-blink status, addressed
        /// to the linked plane's own ID, over TCP. It returns quietly when disconnected.
        /// </summary>
        protected void UpdatePilotLight()
        {
            if (LinkedPlane == null)
            {
                return;
            }

            var planeId = LinkedPlane.PlaneID;
            var formationCmdMsg = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(2, FormationCmdMode.Flight, 0xE8, 0x26, 0x54, MAVLink.MAV_RGB_STATUS.FAST_BLINK, planeId, planeId, 0);
            LinkedPlane.TCP_SendML(formationCmdMsg, true);
        }

        /// <summary>
        /// The hit sound plays even when the overlay image is missing. The overlay jumps to opaque
        /// and fades to transparent over 0.7 s linearly; a new hit kills the old fade first, so the
        /// fade always restarts from full. A 230 vibration call is added when the Vibrate setting
        /// is on.
        /// </summary>
        protected virtual void UpdateDamageImageAlpha()
        {
            SoundExtension.PlaySound(GameEntry.Sound, 20001);

            if (m_DamageImage == null)
            {
                return;
            }

            m_DamageTween?.Kill();
            m_DamageImage.color = new Color(1f, 1f, 1f, 1f);
            m_DamageTween = m_DamageImage.DOFade(0f, 0.7f).SetEase(Ease.Linear);
            if (GameEntry.Setting.GetBool("Vibrate"))
            {
                VibrateUtility.Vibrate(230);
            }
        }

        /// <summary>
        /// Empty hook; InitPilotForm calls it with m_FullHpVolume on every open.
        /// </summary>
        protected virtual void UpdateHpVolume(int value)
        {
        }

        /// <summary>
        /// The test panel follows DroneMgr.DeveloperMode. The stick debug text is refreshed only
        /// when the panel field is assigned.
        /// </summary>
        protected virtual void ShowOrHideTestFunctionPanel()
        {
            if (m_TestFunctionPanel != null)
            {
                var value = GameEntry.DroneMgr.DeveloperMode;
                if (m_TestFunctionPanel.gameObject.activeSelf != value)
                {
                    m_TestFunctionPanel.gameObject.SetActive(value);
                }

                if (m_StickValueTestText)
                {
                    m_StickValueTestText.text = m_StickTestValue;
                }
            }
        }

        private void UpdateWiFiButtonSprite()
        {
            // Reflects DroneMgr.NetworkAlive every frame; tapping the button opens the system WiFi
            // settings.
            bool networkAlive = GameEntry.DroneMgr.NetworkAlive;
            m_WiFiButton.image.overrideSprite = networkAlive ? m_WiFiOnSprite : m_WiFiOffSprite;
        }

        /// <summary>
        /// Runs every frame to drive the paddle-lock slider. It shows the warning tip while a lock
        /// is pending, keeps the value in range, and on release either sends the lock or snaps the
        /// slider back.
        /// </summary>
        protected void RefreshLockSliderValues()
        {
            if (m_LockedPaddle)
            {
                var dateTime = DateTime.Now;
                var tips = GameEntry.Localization.GetString("30240");
                // ShowTip receives a callback that clears m_LockedPaddle when it runs, so the tip
                // is requested again each frame only until that callback first runs. The callback
                // hides the slider once 2.4 s have passed with it not held, and returns true once
                // 2.5 s have passed with it not held.
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    m_LockedPaddle = false;
                    if ((DateTime.Now - dateTime).TotalSeconds >= 2.4f && !m_LockSlider.isOnPointerDown)
                    {
                        m_LockSlider.gameObject.SetActive(false);
                    }
                    return (DateTime.Now - dateTime).TotalSeconds >= 2.5f && !m_LockSlider.isOnPointerDown;
                }, TipItem.TipsLevel.Warning);
            }

            // The slider is kept in 0.14..1, and 0.14 is its resting value.
            float minValue = 0.14f, maxValue = 1f;
            m_LockSlider.value = Mathf.Clamp(m_LockSlider.value, minValue, maxValue);
            if (m_LockSlider.gameObject.activeSelf)
            {
                // isOnPointerUp is a one-shot flag on CustomSlider and is cleared here, so each
                // release is handled once. Releasing at the end sends Locked and hides the slider;
                // releasing anywhere short of it snaps back to 0.14.
                if (m_LockSlider.value >= maxValue && m_LockSlider.isOnPointerUp)
                {
                    m_LockSlider.isOnPointerUp = false;
                    LinkedManager.Locked(FormationCmdMode.Flight);
                    m_LockSlider.value = minValue;
                    m_LockSlider.gameObject.SetActive(false);
                    m_LockedPaddle = false;
                }

                if (m_LockSlider.value < maxValue && m_LockSlider.isOnPointerUp)
                {
                    m_LockSlider.value = minValue;
                    m_LockSlider.isOnPointerUp = false;
                }
            }
        }

        /// <summary>
        /// Runs every frame and drives the video retry cycle. Disconnecting clears both flags, so
        /// no retry runs without a plane.
        /// </summary>
        protected virtual void ReopenVideoWhenVideoStopped()
        {
            if (LinkedPlane == null)
            {
                m_VideoPlayError = m_VideoStopped = false;
                return;
            }

            // 图传打开失败后再次打开
            if (m_VideoPlayError)
            {
                // An error first requests a close. The callback passed last marks the video
                // stopped, and a later frame that sees m_VideoStopped requests the reopen.
                LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, false, null, null, () => m_VideoStopped = true);
                m_VideoPlayError = false;
            }
            else
            {
                if (m_VideoStopped)
                {
                    UnityEngine.Debug.LogFormat("当图传关闭后尝试再次打开图传! {0:HH:mm:ss}", DateTime.Now);
                    // Success fires a success loading event. Failure fires a failure event and may
                    // show the retry dialog, whose confirm sets m_VideoPlayError and restarts the
                    // cycle.
                    LinkedManager.OpenOrCloseVideo(m_VideoDecodeSample, true, LoadedVideoSuccessCallback, () =>
                    {
                        LoadedVideoFailureCallback();
                        VideoOpenFailedDialog();
                    });
                    // Cleared right after the request, so the reopen is issued once rather than
                    // every frame while it is pending.
                    m_VideoStopped = false;
                }
            }
        }

        /// <summary>
        /// Shows the retry dialog only during the driving or battle procedures, and not when any
        /// dialog form is already loaded, so repeated failures do not stack dialogs.
        /// </summary>
        protected void VideoOpenFailedDialog()
        {
            if (GameEntry.UI == null || GameEntry.Procedure == null || GameEntry.Procedure.CurrentProcedure == null)
            {
                return;
            }

            if (!(GameEntry.Procedure.CurrentProcedure is ProcedureDriving) && !(GameEntry.Procedure.CurrentProcedure is ProcedureBattle))
            {
                return;
            }

            var uis = GameEntry.UI.GetAllLoadedUIForms();
            for (int i = 0; uis is not null && i < uis.Length; i++)
            {
                if (uis[i].Logic is DialogForm)
                {
                    return;
                }
            }

            GameEntry.UI.OpenDialog(new DialogParams()
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("50101"),
                Message = GameEntry.Localization.GetString("50102"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                OnClickConfirm = (userData) =>
                {
                    // Confirm restarts the close-then-reopen cycle; cancel leaves the video off
                    // until something sets a flag again.
                    m_VideoPlayError = true;
                    m_VideoStopped = false;
                },
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickCancel = (userData) =>
                {
                    m_VideoPlayError = m_VideoStopped = false;
                },
            });
        }

        /// <summary>
        /// Keyboard and mouse input is read only in the Windows player and only while a plane is
        /// linked.
        /// </summary>
        private void UpdateKeyboardMouseDeviceInput()
        {
            if (LinkedPlane == null || Application.platform != RuntimePlatform.WindowsPlayer)
            {
                return;
            }

            UpdateSkillsByKeyboard();
            UpdateCameraAngleByKeyboard();

            UpdateFireAndScaneByKeyboardOrMouse();
            UpdatePilotMoveAndRotateByKeyboardOrMouse();
        }

        /// <summary>
        /// Each top-row and keypad digit pair tints its skill button with the pressed colour on key
        /// down and calls its handler, then restores the normal colour on key up.
        /// </summary>
        private void UpdateSkillsByKeyboard()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
            {
                m_Skill01Button.image.color = m_Skill01Button.colors.pressedColor;
                OnSkill01ButtonClickEvent();
            }
            if (Input.GetKeyUp(KeyCode.Alpha1) || Input.GetKeyUp(KeyCode.Keypad1))
            {
                m_Skill01Button.image.color = m_Skill01Button.colors.normalColor;
            }
            if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
            {
                m_Skill02Button.image.color = m_Skill02Button.colors.pressedColor;
                OnSkill02ButtonClickEvent();
            }
            if (Input.GetKeyUp(KeyCode.Alpha2) || Input.GetKeyUp(KeyCode.Keypad2))
            {
                m_Skill02Button.image.color = m_Skill02Button.colors.normalColor;
            }

            if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
            {
                m_Skill03Button.image.color = m_Skill03Button.colors.pressedColor;
                OnSkill03ButtonClickEvent();
            }
            if (Input.GetKeyUp(KeyCode.Alpha3) || Input.GetKeyUp(KeyCode.Keypad3))
            {
                m_Skill03Button.image.color = m_Skill03Button.colors.normalColor;
            }

            if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
            {
                m_Skill04Button.image.color = m_Skill04Button.colors.pressedColor;
                OnSkill04ButtonClickEvent();
            }
            if (Input.GetKeyUp(KeyCode.Alpha4) || Input.GetKeyUp(KeyCode.Keypad4))
            {
                m_Skill04Button.image.color = m_Skill04Button.colors.normalColor;
            }
        }

        /// <summary>
        /// 0 looks down and 9 looks up. Each press sends one step of 2 through the left-button
        /// handler and tints the left and right buttons together so they match.
        /// </summary>
        private void UpdateCameraAngleByKeyboard()
        {
            if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
            {
                m_LeftLookDownButton.image.color = m_LeftLookDownButton.colors.pressedColor;
                m_RightLookDownButton.image.color = m_RightLookDownButton.colors.pressedColor;
                OnLeftLookDownButtonClickEvent();
            }
            if (Input.GetKeyUp(KeyCode.Alpha0) || Input.GetKeyUp(KeyCode.Keypad0))
            {
                m_LeftLookDownButton.image.color = m_LeftLookDownButton.colors.normalColor;
                m_RightLookDownButton.image.color = m_RightLookDownButton.colors.normalColor;
            }

            if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
            {
                m_LeftLookUpButton.image.color = m_LeftLookUpButton.colors.pressedColor;
                m_RightLookUpButton.image.color = m_RightLookUpButton.colors.pressedColor;
                OnLeftLookUpButtonClickEvent();
            }

            if (Input.GetKeyUp(KeyCode.Alpha9) || Input.GetKeyUp(KeyCode.Keypad9))
            {
                m_LeftLookUpButton.image.color = m_LeftLookUpButton.colors.normalColor;
                m_RightLookUpButton.image.color = m_RightLookUpButton.colors.normalColor;
            }
        }

        /// <summary>
        /// Mouse mode adds the right mouse button to F and H for the QR action, and the left mouse
        /// button to Space for fire.
        /// </summary>
        private void UpdateFireAndScaneByKeyboardOrMouse()
        {
            if (m_UseMouseDevice)
            {
                if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.H) || Input.GetKeyDown(KeyCode.Mouse1))
                {
                    if (m_LeftQRCodeButton != null)
                    {
                        m_LeftQRCodeButton.image.color = m_LeftQRCodeButton.colors.pressedColor;
                    }
                    if (m_RightQRCodeButton != null)
                    {
                        m_RightQRCodeButton.image.color = m_RightQRCodeButton.colors.pressedColor;
                    }
                    OnQRCodeButtonClickEvent();
                }

                if (Input.GetKeyUp(KeyCode.F) || Input.GetKeyUp(KeyCode.H) || Input.GetKeyUp(KeyCode.Mouse1))
                {
                    if (m_LeftQRCodeButton != null)
                    {
                        m_LeftQRCodeButton.image.color = m_LeftQRCodeButton.colors.normalColor;
                    }
                    if (m_RightQRCodeButton != null)
                    {
                        m_RightQRCodeButton.image.color = m_RightQRCodeButton.colors.normalColor;
                    }
                }

                // && binds tighter than ||, so Space always fires. The left mouse button fires
                // only when an EventSystem exists and the pointer is not over UI, so clicking a
                // button does not also fire.
                if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse0) && EventSystem.current && !EventSystem.current.IsPointerOverGameObject())
                {
                    var leftSprite = m_LeftFireButton.spriteState;
                    m_LeftFireButton.image.overrideSprite = leftSprite.pressedSprite;
                    var rightSprite = m_RightFireButton.spriteState;
                    m_RightFireButton.image.overrideSprite = rightSprite.pressedSprite;
                    OnFireButtonClickEvent();
                }

                // On release both fire buttons switch to the disabled sprite from their sprite
                // state.
                if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Mouse0) && EventSystem.current && !EventSystem.current.IsPointerOverGameObject())
                {
                    var leftSprite = m_LeftFireButton.spriteState;
                    m_LeftFireButton.image.overrideSprite = leftSprite.disabledSprite;
                    var rightSprite = m_RightFireButton.spriteState;
                    m_RightFireButton.image.overrideSprite = rightSprite.disabledSprite;
                }

                // Returns so the keyboard-only branch below is not run in the same frame.
                return;
            }

            // Keyboard-only mode: F or H trigger the QR action and Space fires; the mouse is
            // ignored.
            if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.H))
            {
                if (m_LeftQRCodeButton != null)
                {
                    m_LeftQRCodeButton.image.color = m_LeftQRCodeButton.colors.pressedColor;
                }
                if (m_RightQRCodeButton != null)
                {
                    m_RightQRCodeButton.image.color = m_RightQRCodeButton.colors.pressedColor;
                }
                OnQRCodeButtonClickEvent();
            }


            if (Input.GetKeyUp(KeyCode.F) || Input.GetKeyUp(KeyCode.H))
            {
                if (m_LeftQRCodeButton != null)
                {
                    m_LeftQRCodeButton.image.color = m_LeftQRCodeButton.colors.normalColor;
                }
                if (m_RightQRCodeButton != null)
                {
                    m_RightQRCodeButton.image.color = m_RightQRCodeButton.colors.normalColor;
                }
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                var leftSprite = m_LeftFireButton.spriteState;
                m_LeftFireButton.image.overrideSprite = leftSprite.pressedSprite;
                var rightSprite = m_RightFireButton.spriteState;
                m_RightFireButton.image.overrideSprite = rightSprite.pressedSprite;
                OnFireButtonClickEvent();
            }

            if (Input.GetKeyUp(KeyCode.Space))
            {
                var leftSprite = m_LeftFireButton.spriteState;
                m_LeftFireButton.image.overrideSprite = leftSprite.disabledSprite;
                var rightSprite = m_RightFireButton.spriteState;
                m_RightFireButton.image.overrideSprite = rightSprite.disabledSprite;
            }
        }

        /// <summary>
        /// In mouse mode only WASD drives the left stick and the right stick is left to other
        /// input; in keyboard mode IJKL also drive the right stick.
        /// </summary>
        private void UpdatePilotMoveAndRotateByKeyboardOrMouse()
        {
            if (m_UseMouseDevice)
            {
                // W beats S and A beats D when both are held. An axis is zeroed only on the frame
                // a key of its pair is released with neither key held; otherwise an idle axis is
                // left untouched.
                if (Input.GetKey(KeyCode.W))
                {
                    m_LeftStick.SetY(1);
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    m_LeftStick.SetY(-1);
                }
                else if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.S))
                {
                    m_LeftStick.SetY(0);
                }
                if (Input.GetKey(KeyCode.A))
                {
                    m_LeftStick.SetX(-1);
                }
                else if (Input.GetKey(KeyCode.D))
                {
                    m_LeftStick.SetX(1);
                }
                else if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.D))
                {
                    m_LeftStick.SetX(0);
                }
                return;
            }

            if (Input.GetKey(KeyCode.W))
            {
                m_LeftStick.SetY(1);
            }
            else if (Input.GetKey(KeyCode.S))
            {
                m_LeftStick.SetY(-1);
            }
            else if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.S))
            {
                m_LeftStick.SetY(0);
            }

            if (Input.GetKey(KeyCode.A))
            {
                m_LeftStick.SetX(-1);
            }
            else if (Input.GetKey(KeyCode.D))
            {
                m_LeftStick.SetX(1);
            }
            else if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.D))
            {
                m_LeftStick.SetX(0);
            }

            if (Input.GetKey(KeyCode.I))
            {
                m_RightStick.SetY(1);
            }
            else if (Input.GetKey(KeyCode.K))
            {
                m_RightStick.SetY(-1);
            }
            else if (Input.GetKeyUp(KeyCode.I) || Input.GetKeyUp(KeyCode.K))
            {
                m_RightStick.SetY(0);
            }

            if (Input.GetKey(KeyCode.J))
            {
                m_RightStick.SetX(-1);
            }
            else if (Input.GetKey(KeyCode.L))
            {
                m_RightStick.SetX(1);
            }
            else if (Input.GetKeyUp(KeyCode.J) || Input.GetKeyUp(KeyCode.L))
            {
                m_RightStick.SetX(0);
            }
        }

        /// <summary>
        /// Background loop. Every 50 ms it updates the debug text, stops when the token source is
        /// null or cancelled, and otherwise sends the current manual-control message over UDP to
        /// the linked plane's NetDevice.
        /// </summary>
        private async void UpdateStickMavlinkMsg()
        {
            while (true)
            {
                // The stop check is captured before formatting, so the debug text is still written
                // on the last pass.
                bool isCancellationRequested = m_CancellationTokenSource == null || m_CancellationTokenSource.IsCancellationRequested;
                m_StickTestValue = string.Format("{0},{1} ({2},{3},{4},{5})", m_LeftStickValue.ToString(), m_RightStickValue.ToString()
                    , m_ManualControlMsg.x, m_ManualControlMsg.y, m_ManualControlMsg.z, m_ManualControlMsg.r);

                // 取消不做了
                if (isCancellationRequested)
                {
                    break;
                }
                // While grounded, holding the left stick down-left and the right stick down-right
                // past 0.6 on every axis calls ForceDownloadAndUpgradePilotFirmware. The call is
                // made only when that pattern matches, and if it returns true the control message
                // is skipped for that pass.
                if (LinkedPlane != null)
                {
                    // 一体机机架子升级
                    if (!m_Flying
                        && (m_LeftStickValue.x < -0.6f && m_LeftStickValue.y < -0.6f) 
                        && (m_RightStickValue.x > 0.6f && m_RightStickValue.y < -0.6f)
                        && GameEntry.DroneMgr.ForceDownloadAndUpgradePilotFirmware(LinkedPlane))
                    {
                        await Task.Delay(50);
                        continue;
                    }

                    // Sent on every pass whether or not the sticks moved, so the plane keeps
                    // getting the latest values.
                    CommunicationMgr.UDP.Send_MLStructure(m_ManualControlMsg, LinkedPlane.NetDevice, 8085, false);
                }
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Converts the raw stick values into message fields each frame. Nearly axis-aligned input
        /// is snapped so small drift on the other axis is dropped.
        /// </summary>
        private void RefreshStickValue()
        {
            if (m_UseJapaneseHand)
            {
                // In Japanese mode the right stick snaps only to straight up or down and the left
                // stick only to straight left or right, each within 15 degrees. A stick that does
                // not snap is passed through raw, whatever the other stick does.
                var cross = IsCross(m_RightStickValue, false, out Vector2 rightDirection);
                var cross02 = IsCross(m_LeftStickValue, true, out Vector2 leftDirection);
                if (cross)
                {
                    UpdateLeftStick(cross02 ? leftDirection : m_LeftStickValue);
                    UpdateRightStick(rightDirection);
                }
                else if (cross02)
                {
                    UpdateLeftStick(leftDirection);
                    UpdateRightStick(m_RightStickValue);
                }
                else
                {
                    UpdateLeftStick(m_LeftStickValue);
                    UpdateRightStick(m_RightStickValue);
                }
                return;
            }



            // In American mode the left stick is never snapped; the right stick snaps to whichever
            // of the four axes it lies within 15 degrees of.
            UpdateLeftStick(m_LeftStickValue);
            if (IsCross(new Vector2(m_RightStickValue.x, m_RightStickValue.y), out Vector2 direction))
            {
                UpdateRightStick(direction);
            }
            else
            {
                UpdateRightStick(m_RightStickValue);
            }
        }

        /// <summary>
        /// 更新左摇杆
        /// </summary>
        /// <param name="stick"></param>
        protected virtual void UpdateLeftStick(Vector2 stick)
        {
            // Japanese mode feeds the left stick's vertical axis into x, and American mode feeds
            // it into z. The horizontal axis always feeds r.
            if (m_UseJapaneseHand)
            {
                m_ManualControlMsg.x = OnCountStickValue(stick.y);
            }
            else
            {
                m_ManualControlMsg.z = OnCountStickValue(stick.y);
            }
            m_ManualControlMsg.r = OnCountStickValue(stick.x);
        }

        /// <summary>
        /// 更新右摇杆
        /// </summary>
        /// <param name="stick"></param>
        protected virtual void UpdateRightStick(Vector2 stick)
        {
            // Mirror of UpdateLeftStick: vertical feeds z in Japanese mode and x in American mode,
            // and horizontal always feeds y, so each mode fills all four fields exactly once.
            if (m_UseJapaneseHand)
            {
                m_ManualControlMsg.z = OnCountStickValue(stick.y);
            }
            else
            {
                m_ManualControlMsg.x = OnCountStickValue(stick.y);
            }
            m_ManualControlMsg.y = OnCountStickValue(stick.x);
        }

        /// <summary>
        /// 统一赋值操纵杆的数值
        /// </summary>
        /// <param name="v"></param>
        protected short OnCountStickValue(float v)
        {
            // Values within 0.05 of centre become 0 as a dead zone; others are scaled by 1000 and
            // truncated. Examples: 0.5 gives 500, -1 gives -1000, 0.03 gives 0, 0.0519 gives 51.
            if (Mathf.Abs(v) > 0.05f)
            {
                return (short)(v * 1000f);
            }
            return 0;
        }

        /// <summary>
        /// 判断下来摇杆是否小于等于基于90度/180度的容差值,即认为水平线上下的方向上目前只有一个轴上有数据,另一个轴放弃。
        /// </summary>
        /// <param name="stick"></param>
        /// <param name="horizontal">对应左摇杆</param>
        /// <param name="direction"></param>
        /// <param name="toleranceValue">容差值,默认15度</param>
        /// <returns>返回true,则为表示没有超过容差值</returns>
        private bool IsCross(Vector2 stick, bool horizontal, out Vector2 direction, float toleranceValue = 15f)
        {
            // A zero input returns false with a zero direction.
            direction = Vector2.zero;
            if (stick.magnitude == 0)
            {
                return false;
            }

            Vector2 normalized = stick.normalized;
            // horizontal offers left and right as the axes to snap to; otherwise up and down are
            // offered.
            var directions = horizontal ? new Vector2[2] { Vector2.left, Vector2.right } : new Vector2[2] { Vector2.up, Vector2.down };

            for (int i = 0; i < directions.Length; i++)
            {
                // On a match the axis is scaled to the stick's magnitude, which keeps the push
                // strength. Example: (0.1, 0.8) is about 7 degrees from up, so it becomes (0,
                // 0.806). Because 15 degrees is under half of 90, at most one axis can match.
                if (Vector2.Angle(normalized, directions[i]) <= toleranceValue)
                {
                    direction = directions[i].normalized * stick.magnitude;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断下来摇杆是否小于等于基于90度/180度的容差值。下面函数都会用到
        /// </summary>
        /// <param name="stick"></param>
        /// <param name="direction"></param>
        /// <param name="toleranceValue">容差值,默认15度</param>
        /// <returns>返回true,则为表示没有超过容差值</returns>
        private bool IsCross(Vector2 stick, out Vector2 direction, float toleranceValue = 15f)
        {
            direction = Vector2.zero;

            if (stick.magnitude == 0)
            {
                return false;
            }

            Vector2 normalized = stick.normalized;
            // Tries all four axes in order and returns the first within tolerance; with 15
            // degrees, only one can ever match.
            Vector2[] directions = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
            for (int i = 0; i < directions.Length; i++)
            {
                if (Vector2.Angle(normalized, directions[i]) <= toleranceValue)
                {
                    direction = directions[i].normalized * stick.magnitude;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the endless camera strip centred: content moved more than half its height is
        /// shifted back by a full height. Example: with height 400, y -210 becomes 190 and y 230
        /// becomes -170.
        /// </summary>
        private void UpdateCameraScrollRectContentPosition()
        {
            var content = m_CameraScrollRect.content;
            var sizeDelta = content.sizeDelta;
            var halfSizeDelta = sizeDelta.y / 2;
            if (content.anchoredPosition.y < -halfSizeDelta)
            {
                content.anchoredPosition += new Vector2(0f, sizeDelta.y);
            }
            else if (content.anchoredPosition.y > halfSizeDelta)
            {
                content.anchoredPosition -= new Vector2(0f, sizeDelta.y);
            }
        }

        /// <summary>
        /// Records the pointer's screen y at drag start for OnCameraScrollRectEndDrag.
        /// </summary>
        private void OnCameraScrollRectBeginDrag(PointerEventData pointerEventData)
        {
            m_LastPoint = pointerEventData.position.y;
        }

        private void OnCameraScrollRectEndDrag(PointerEventData pointerEventData)
        {
            // The whole drag becomes one command. A distance of zero or more means up, and a tenth
            // of the distance, truncated by the ushort cast, is the step. Example: a 135 px upward
            // drag sends 13, while a 5 px drag sends 0.
            var value = pointerEventData.position.y - m_LastPoint;
            var scrollUp = value >= 0;
            var changeValue = (ushort)(Mathf.Abs(value) * 0.1f);
            UpdateCameraRelativeAngle(changeValue, scrollUp);
        }

        /// <summary>
        /// Does nothing when disconnected. Otherwise it builds a plane command with cmd 8 and type
        /// 5 for up or 6 for down, the step as data and the plane's ID. It stamps the shared
        /// MavLink systemToken, increasing it after use, and sends the command over UDP.
        /// </summary>
        private void UpdateCameraRelativeAngle(ushort relativeAngle, bool scrollUp)
        {
            if (LinkedPlane is null)
            {
                return;
            }

            byte cmd = 8;
            byte type = scrollUp ? (byte)5 : (byte)6;
            m_CameraControlMsg.cmd = cmd;
            m_CameraControlMsg.type = type;
            m_CameraControlMsg.data = relativeAngle;
            m_CameraControlMsg.plane_id = LinkedPlane.PlaneID;
            m_CameraControlMsg.token = CommunicationMgr.MavLink.systemToken++;
            CommunicationMgr.UDP.Send_MLStructure(m_CameraControlMsg, LinkedPlane.NetDevice, 8085, false);
        }

        /// <summary>
        /// Resets touch tracking and derives the canvas conversion values from the current screen
        /// size. It runs on every open, so a different screen size is picked up.
        /// </summary>
        private void InitPointerEventDataAndRatio()
        {
            m_LeftTouchDict.Clear();
            m_RightTouchDict.Clear();
            m_LeftLimit = m_LeftLimit = false;
            m_LeftAnchoredPosition = m_RightAnchoredPosition = Vector2.zero;
            // Created against the current EventSystem and reused for every raycast and every call
            // forwarded to a stick.
            m_EventData = new PointerEventData(EventSystem.current);
            m_CanvasHeight = 1080f;
            m_WidthRatio = 1080f / Screen.height;
            m_HeightRatio = 1080f / Screen.height;
            // Example: a 2400x1080 screen gives ratio 1 and middle 1200; a 1200x540 screen gives
            // ratio 2 and middle 1200.
            m_Middle = Screen.width * 1080f / Screen.height / 2;
        }

        /// <summary>
        /// 动态摇杆
        /// </summary>
        /// <returns></returns>
        private bool UseDynamicStick()
        {
            // Sticks follow the finger only on Android and iPhone, and only when
            // DroneMgr.DynamicStick is set.
            return (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) && GameEntry.DroneMgr.DynamicStick;
        }

        /// <summary>
        /// 处理点击摇杆整体
        /// </summary>
        private void UpdateTouchIndexAndCheckTouchPhase()
        {
            // Otherwise the sticks stay in place and handle their own input.
            if (!UseDynamicStick())
            {
                return;
            }

            // Order matters: finger IDs are gathered first, then presses place the sticks, drags
            // move them and releases send them home, all from the same frame's touches.
            UpdateTouchIndex();
            CheckPressDown(true, ref m_LeftAnchoredPosition);
            CheckPressDown(false, ref m_RightAnchoredPosition);
            CheckDragging(true, ref m_LeftLimit, ref m_LeftAnchoredPosition);
            CheckDragging(false, ref m_RightLimit, ref m_RightAnchoredPosition);
            StickPressUp(true);
            StickPressUp(false);
        }

        /// <summary>
        /// 收集左右两边的手指ID
        /// </summary>
        private void UpdateTouchIndex()
        {
            // No touches, or IsCover being true, clears both sides, which makes StickPressUp send
            // the sticks home.
            if (Input.touchCount <= 0 || IsCover)
            {
                m_LeftTouchDict.Clear();
                m_RightTouchDict.Clear();
                return;
            }

            for (var i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.GetTouch(i);
                var fingerId = touch.fingerId;
                // 1.按下时检测左右TouchInfo对象
                if (touch.phase == TouchPhase.Began)
                {
                    var pos = touch.position;
                    m_EventData.position = pos;
                    // A new touch is claimed for a side only if three things hold. Its x, scaled
                    // to canvas units, falls on that side of m_Middle; PointerOverStick accepts
                    // it; and that side has no finger yet.
                    var pointerOverStick = PointerOverStick(m_EventData);
                    // 画布像素旋转矫正
                    if (touch.position.x * m_WidthRatio <= m_Middle && pointerOverStick && m_LeftTouchDict.Count == 0)
                    {
                        m_LeftTouchDict.Add(fingerId, touch);
                    }

                    if (touch.position.x * m_WidthRatio > m_Middle && pointerOverStick && m_RightTouchDict.Count == 0)
                    {
                        m_RightTouchDict.Add(fingerId, touch);
                    }
                }

                // Ending or cancelling the tracked finger frees its side for the next touch.
                if (m_LeftTouchDict.ContainsKey(fingerId))
                {
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        m_LeftTouchDict.Clear();
                    }
                }

                if (m_RightTouchDict.ContainsKey(fingerId))
                {
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        m_RightTouchDict.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Returns this frame's Touch for the finger tracked on the given side, or null when none
        /// of the current touches is tracked there.
        /// </summary>
        private Touch? GetTouch(bool leftStick)
        {
            for (var i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.GetTouch(i);
                var fingerId = touch.fingerId;
                if (leftStick)
                {
                    if (m_LeftTouchDict.ContainsKey(fingerId))
                    {
                        return touch;
                    }
                }
                else
                {
                    if (m_RightTouchDict.ContainsKey(fingerId))
                    {
                        return touch;
                    }
                }
            }
            return default;
        }

        /// <summary>
        /// 检测按下
        /// </summary>
        /// <param name="leftStick"></param>
        private void CheckPressDown(bool leftStick, ref Vector2 currentAnchoredPosition)
        {
            // Only the Began frame places the stick; later phases belong to CheckDragging and
            // StickPressUp.
            var touchNullable = GetTouch(leftStick);

            if (!touchNullable.HasValue || touchNullable.Value.phase != TouchPhase.Began)
            {
                return;
            }

            var pos = touchNullable.Value.position;
            m_EventData.position = pos;
            // Converts the touch from screen pixels to canvas units before clamping.
            pos.x *= m_WidthRatio;
            pos.y *= m_HeightRatio;
            var stickTransform = leftStick ? m_LeftStick.transform as RectTransform : m_RightStick.transform as RectTransform;

            float minX, maxX, minY, maxY, clampX, clampY;
            if (leftStick)
            {
                // Left stick limits: x from 69 to m_Middle minus 227, y from 69 to 1080. Example
                // with middle 1200: a touch at canvas x 1000 is clamped to 973 and sets
                // m_LeftLimit.
                minX = m_BoundaryMinValue;
                maxX = m_Middle - m_DefaultPoint;
                minY = m_BoundaryMinValue;
                maxY = m_CanvasHeight;
                clampX = Mathf.Clamp(pos.x, minX, maxX);
                clampY = Mathf.Clamp(pos.y, minY, maxY);
                m_LeftLimit = pos.x >= maxX;
            }
            else
            {
                // The right stick's x is a negative offset from the right edge, limited to 227
                // minus m_Middle up to -69. Example with width 2400 and middle 1200: a touch at x
                // 2300 is 100 from the edge and gives -100; one at x 1100 is clamped to -973 and
                // sets m_RightLimit.
                minX = m_DefaultPoint - m_Middle;
                maxX = -m_BoundaryMinValue;
                minY = m_BoundaryMinValue;
                maxY = m_CanvasHeight;
                float temp = Screen.width * m_WidthRatio - pos.x;
                clampX = Mathf.Clamp(-temp, minX, maxX);
                clampY = Mathf.Clamp(pos.y, minY, maxY);
                m_RightLimit = -temp <= minX;
            }
            var vector = new Vector2(clampX, clampY);
            stickTransform.anchoredPosition = vector;
            // Stores the raw screen position of the touch, not the clamped canvas position, as the
            // point CheckDragging measures movement from.
            currentAnchoredPosition = touchNullable.Value.position;
        }

        /// <summary>
        /// 拖拽中
        /// </summary>
        private void CheckDragging(bool leftStick, ref bool limit, ref Vector2 stickAnchoredPosition)
        {
            // Only Moved frames of the tracked finger are forwarded.
            var touchNullable = GetTouch(leftStick);
            if (!touchNullable.HasValue || touchNullable.Value.phase != TouchPhase.Moved)
            {
                return;
            }

            // The first move after a press clamped at the inner boundary is used up without being
            // forwarded.
            if (limit)
            {
                limit = false;
                return;
            }

            var stick = leftStick ? m_LeftStick : m_RightStick;
            var vector1 = touchNullable.Value.position;
            var vector2 = stickAnchoredPosition;
            var dis = Vector2.Distance(vector1, vector2);
            // Moves within 20 screen pixels of the press point are ignored. Once a move goes past
            // that, the reference is zeroed so every later move is forwarded whatever its
            // distance.
            if (dis <= m_StationaryMinValue && stickAnchoredPosition != Vector2.zero)
            {
                return;
            }

            stickAnchoredPosition = Vector2.zero;
            m_EventData.position = touchNullable.Value.position;
            // Hands the finger position to the stick, which works out its own value and raises
            // onValueChanged.
            stick.OnDragging(m_EventData);
        }

        /// <summary>
        /// 抬起
        /// </summary>
        /// <param name="leftStick"></param>
        private void StickPressUp(bool leftStick)
        {
            // Runs every frame. With no tracked finger, or on its Ended or Canceled frame, the
            // stick goes back to its home position and receives a pointer-up, so an idle stick is
            // reset again on each frame.
            var touchNullable = GetTouch(leftStick);
            var stick = leftStick ? m_LeftStick : m_RightStick;
            // 为空,说明结束监听
            if (!touchNullable.HasValue || touchNullable.Value.phase == TouchPhase.Ended ||
                touchNullable.Value.phase == TouchPhase.Canceled)
            {
                // 为出界限判断时,归位
                (stick.transform as RectTransform).anchoredPosition = leftStick ? m_LeftStickAnchoredPosition : m_RightStickAnchoredPosition;
                stick.OnPointerUp(m_EventData);
            }
        }

        /// <summary>
        /// 指针按下时判定是否与控制摇杆区域相交
        /// </summary>
        private bool PointerOverStick(PointerEventData pointerEventData)
        {
            // When EventSystem reports the pointer over UI, the touch counts only if every raycast
            // hit is one of the two stick objects, and any other hit rejects it. When the pointer
            // is not over UI, the touch is accepted.
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                var raycastResults = new System.Collections.Generic.List<RaycastResult>();
                EventSystem.current.RaycastAll(pointerEventData, raycastResults);
                for (var index = 0; index < raycastResults.Count; index++)
                {
                    // Hits are matched to the sticks by comparing GameObject hash codes.
                    var hashCode = raycastResults[index].gameObject.GetHashCode();
                    var leftHashCode = m_LeftStick.gameObject.GetHashCode();
                    var rightHashCode = m_RightStick.gameObject.GetHashCode();
                    if (hashCode != leftHashCode && hashCode != rightHashCode)
                    {
                        return false;
                    }
                }

                return true;
            }

            return true;
        }
    }
}
