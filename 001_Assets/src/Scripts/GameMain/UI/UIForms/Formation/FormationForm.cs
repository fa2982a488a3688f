/*
 * Drives a Unity UI form that runs a drone formation show: it connects to planes, uploads a dance
 * step file to each plane, runs a pre-flight check, time-syncs the fleet, then starts a delayed
 * take-off or a repeated landing. Progress moves through the FormationProgress stages, and
 * UpdateFormationFormByFormationProgress sets which panels and buttons are visible for each stage.
 * OnUpdate polls every frame: it rebuilds the plane list sorted by PlaneID, recomputes the check
 * flags and advances the upload state machine, whose concurrent dictionaries are filled by MAVLink
 * file-response ACKs. Time sync starts in OpenTimeSyncDialogWhenStartTimeSync, collects formation
 * ACKs in m_TimeSyncDict, opens the take-off delay panel and finally runs the take-off coroutine,
 * which commands only the synced planes. OnInit binds the buttons once, while OnOpen and OnClose
 * pair every subscription, listener and coroutine.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading;
using MAVLink;
using System.Collections;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using GameFramework.Event;

namespace GameMain
{
    /// <summary>
    /// Form instance reused across opens: OnInit runs once, while OnOpen and OnClose bracket each
    /// visit and reset the per-visit state. Much of the form's state is written by MAVLink
    /// callbacks and read by OnUpdate, so the polling order inside OnUpdate matters.
    /// </summary>
    public class FormationForm : UGuiForm
    {
        #region 枚举

        /// <summary>
        /// Stages of the screen in the order a normal run walks them. The property
        /// CurrentFormationProgress changes only through UpdateFormationFormByFormationProgress,
        /// which also switches the visible buttons.
        /// </summary>
        public enum FormationProgress : byte
        {
            /// <summary>
            /// Set when the network holds no devices; the router hint panel and the connect button
            /// are shown.
            /// </summary>
            Preparing = 0,
            /// <summary>
            /// Shown for the m_WaitSelfCheckTimeOutInterval seconds that WaitSelfCheckTimeOut waits
            /// before moving on to UploadDance.
            /// </summary>
            Loading,

            /// <summary>
            /// Plane list visible with the upload button; upload also resets the stage to this
            /// value when it starts.
            /// </summary>
            UploadDance,
            /// <summary>
            /// Entered after the placement is confirmed or after the upload result dialog is
            /// confirmed. Only in this stage does GetTakeOffCheckResult open the check result
            /// dialog.
            /// </summary>
            TakeOffCheck,
            /// <summary>
            /// Same buttons as TakeOffCheck, but GetTakeOffCheckResult ignores it, so cancelling
            /// the number report leaves no result dialog pending.
            /// </summary>
            AbortTakeOffCheck,
            /// <summary>
            /// Only stage in which the take-off/land button is visible.
            /// </summary>
            Allready
        }

        /// <summary>
        /// Phase of the dance upload: OnFileResponse routes each ACK by this value, and
        /// CheckSortedLinkedPlaneList moves it forward or back to None.
        /// </summary>
        public enum DanceStatus : byte
        {
            /// <summary>
            /// No upload running; file-response ACKs are dropped and CheckSortedLinkedPlaneList
            /// returns at once.
            /// </summary>
            None = 0,
            /// <summary>
            /// Header info sent to each plane, waiting until every dance ID has been answered.
            /// </summary>
            BroadDanceInfo,
            /// <summary>
            /// Files being pushed to the planes that accepted the header and lack the file.
            /// </summary>
            UploadDanceFile,
        }

        #endregion

        #region 上传舞步、起飞检查

        /// <summary>
        /// Plane IDs with low battery or DroneStatus 0, rebuilt as a new set each frame by
        /// GetAllDeviceFlowPositionAndRotationStatus; the take-off button lists them in its warning
        /// dialog.
        /// </summary>
        private HashSet<ushort> m_LowBatteryOrUnReadyStatusPlaneIdHashSet = new HashSet<ushort>();

        /// <summary>
        /// Captured from the current procedure in OnOpen and cleared in OnClose;
        /// RefreshDanceInfoText fetches it again if it is null while the form is updating.
        /// </summary>
        private ProcedureMain m_ProcedureMain;
        public ProcedureMain ProcedureMain => m_ProcedureMain;
        /// <summary>
        /// Set true when LinkedPlanesReportNumber finishes; GetTakeOffCheckResult consumes it once
        /// in the TakeOffCheck stage to open the result dialog, and every other path clears it.
        /// </summary>
        private bool m_ReportedNumber = false;

        /// <summary>
        /// Handle of the number-report coroutine, kept so StopLinkedPlanesReportNumber can stop it
        /// and turn the lights off.
        /// </summary>
        private Coroutine m_ReportNumberCoroutine = null;

        /// <summary>
        /// Flags from here down are recomputed every frame from the formation items, except where
        /// noted. The take-off check dialog, the tip text and
        /// CheckAllDevicesInNormalStatusWhenTakeOff read them.
        /// </summary>
        private bool m_AllDeviceHardwareNormal = false;
        private bool m_AllDeviceFirmwareNormal = false;
        private bool m_AllDeviceDanceNameNormal = false;
        /// <summary>
        /// True only when every listed plane reports the dance file ID of the selected dance.
        /// </summary>
        private bool m_AllDeviceDanceNameIsSelectedDanceName = false;
        /// <summary>
        /// True when every listed plane has a dance file ID and that ID is in the loaded dance list
        /// with the current location mode as its position type.
        /// </summary>
        private bool m_DanceMatchLocationMode = false;
        private bool m_AllDeviceLocationNormal = false;
        /// <summary>
        /// Read only by the UWB branches of the take-off checks, the result dialog and the tip
        /// text.
        /// </summary>
        private bool m_AllPlaceAndDirectionNormal = false;
        /// <summary>
        /// Written by OnTakeOffCheckButtonClickEvent from the station position check, and forced
        /// false when no formation items exist.
        /// </summary>
        private bool m_DanceRangeNormal = false;
        /// <summary>
        /// False when two listed items report the same plane ID.
        /// </summary>
        private bool m_AllLinkedPlaneIdNormal = false;
        private bool m_AllDeviceBatteryNormal = false;
        /// <summary>
        /// False when any listed plane reports DroneStatus 0.
        /// </summary>
        private bool m_AllDeviceInReadyStatusBeforeTakeOff = false;                                          //飞机起飞前是否处于待命状态


        /// <summary>
        /// 起飞检查：记录每架飞机的方向检查结果
        /// </summary>
        private Dictionary<int, short> m_AllDeviceDirectionNormals;

        /// <summary>
        /// Take-off check panel, where the user confirms the placement before the number report
        /// starts.
        /// </summary>
        [Header("起飞检查")]
        [SerializeField] private RectTransform m_TakeOffCheckPanel = null;
        /// <summary>
        /// Initialized in OnOpen, shut down in OnClose, updated each frame while active and
        /// refreshed with the dance data whenever the check panel opens.
        /// </summary>
        [SerializeField] private PlacementPanel m_PlacementPanel = null;                                //布局界面
        [SerializeField] private Button m_CloseTakeOffCheckPanelButton = null;
        [SerializeField] private Button m_ConfirmPlacementButton = null;                                //确认布局位置

        #region 舞步上传相关数据

        /// <summary>
        /// Upload deadline in seconds, measured from m_StartUploadDateTime by
        /// CheckSortedLinkedPlaneList. Reset to 20 on every open; the developer test field can
        /// change it.
        /// </summary>
        private int m_UploadTimeout = 20;                                                                                  //上传舞步的超时时长（s）

        /// <summary>
        /// 上传舞步的飞机列表：对于飞机列表里的每一架飞机，舞步文件名必须存在且和predanceset.dac中的一致。
        /// </summary>
        private List<LinkedPlane> m_LinkedPlaneUploadList = new List<LinkedPlane>();
        /// <summary>
        /// 舞步编号的列表：predanceset.dac中的舞步编号(不重复)
        /// </summary>
        private List<uint> m_DanceStepIdList = new List<uint>();
        /// <summary>
        /// 舞步文件夹路径
        /// </summary>
        private string m_DanceStepFolderPath;
        /// <summary>
        /// 外部函数设置的舞步信息
        /// </summary>
        private DanceStepInfo m_StoreDanceStepInfo;
        /// <summary>
        /// 上传舞步的状态：开始上传舞步后需要检测：1）舞步文件是否已存在，2）文件是否更新完成
        /// </summary>
        private DanceStatus m_DanceStatus = DanceStatus.None;
        /// <summary>
        /// 开始上传舞步的时间（更新或者取消后重置）
        /// </summary>
        private DateTime m_StartUploadDateTime = default(DateTime);
        /// <summary>
        /// 向飞机广播舞步文件信息:飞机的ID(有响应的飞机), 对下载舞步列表中飞机的ID都有响应,响应可能成功也可能失败.
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_BroadPlaneIDDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 向飞机上传舞步文件:飞机的ID(有响应的飞机), 对下载舞步列表中飞机的ID都有响应,响应可能成功也可能失败.
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_UploadPlaneIDDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 获取舞步信息成功的飞机ID
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_BroadSuccessDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 获取舞步信息失败的飞机ID
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_BroadFailureDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 上传舞步文件失败的飞机ID
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_UploadFailureDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 上传舞步文件成功的飞机ID
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_UploadSuccessDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 存在舞步文件的文件的飞机ID
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_ExistFilePlaneIDDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// 向飞机上传舞步文件时主动取消
        /// </summary>
        private readonly List<CancellationTokenSource> m_CancelTokenSourceList = new List<CancellationTokenSource>();

        #endregion

        /// <summary>
        /// 获取定位模式再定位界面中的临时选择
        /// </summary>
        private LocationMode m_TempModeInLocationPanel = LocationMode.QR;

        /// <summary>
        /// 当前的定位模式
        /// </summary>
        public LocationMode CurrentLocationMode { get; private set; }

        #region 起飞倒计时

        /// <summary>
        /// 自检界面进入后延时2秒切入编队界面
        /// </summary>
        private const float m_WaitSelfCheckTimeOutInterval = 2f;

        #endregion

        #region 舞步时间进度条

        /// <summary>
        /// Refreshed at the start of each OnUpdate by RefrshTakeOffButtonSpriteAndText, so steps
        /// later in the same frame see the current flight state.
        /// </summary>
        public bool PilotInFlight { get; private set; }
        /// <summary>
        /// True from the start of the take-off coroutine until m_ResetButtonsDateTime passes or the
        /// planes are in flight; while true and not flying, the take-off button is greyed out.
        /// </summary>
        private bool m_ClickAllTakeOff = false;

        #endregion

        #region 相机校正和连通性检测

        /// <summary>
        /// 每隔6s向在线但未连接的飞机重新发起连接
        /// </summary>
        private readonly byte m_ReConnectIntervalTime = 6;
        /// <summary>
        /// Time of the last reconnect sweep; the next sweep waits m_ReConnectIntervalTime seconds
        /// from here.
        /// </summary>
        private DateTime m_ReConnectIntervalDateTime = default(DateTime);

        #endregion

        #region 舞步自检的状态

        /// <summary>
        /// 舞步自检的状态
        /// </summary>
        public FormationProgress CurrentFormationProgress { get; private set; } = FormationProgress.Preparing;

        /// <summary>
        ///此属性决定 询问 PC 更新 UI 的速率
        /// </summary>
        private int m_UpdateTimes = 0;

        #endregion

        /// <summary>
        /// 返回指令、起飞、降落指令等需要对飞机列表内的飞机排序:防止飞机列表内的飞机顺序发生变化(新增、离开或者飞机之间的上下级发生变化)，按照单机从小到大地排序
        /// </summary>
        private LinkedPlane[] m_SortedLinkedPlanes;

        /// <summary>
        /// 打开界面后关闭加载界面的计时
        /// </summary>
        private DateTime m_CloseLoadingFormDateTime;

        /// <summary>
        /// Panel for the take-off delay in seconds, opened after time sync completes.
        /// </summary>
        [Header("起飞延时面板")]
        [SerializeField] private RectTransform m_ModifyTakeOffDelayPanel = null;
        /// <summary>
        /// Set to integer-only input in ButtonsAddListener; its end-edit handler clamps typed
        /// values.
        /// </summary>
        [SerializeField] private InputField m_TakeOffDelayInputField = null;
        [SerializeField] private Button m_CancelModifyTakeOffDelayButton = null;
        [SerializeField] private Button m_ConfirmModifyTakeOffDelayButton = null;
        /// <summary>
        /// Take-off delay in seconds, reset to the minimum on open and close. It is added to the
        /// current time to get the absolute take-off instant sent to the planes.
        /// </summary>
        private int m_TakeOffDelayValue = 3;
        /// <summary>
        /// Bounds applied by OnTakeOffDelayInputFieldEndEdit; the confirm button takes the field
        /// text as it stands.
        /// </summary>
        private readonly byte m_TakeOffDelayMinValue = 3;
        private readonly byte m_TakeOffDelayMaxValue = 30;

        #endregion

        #region 3 界面上按钮/文本/图标等UI元素绑定

        #region 3.0 背景
        [Header("背景")]
        [SerializeField] private Image m_Background = null;
        #endregion

        #region 3.1 返回、新手指引、WiFi按钮
        [Header("返回、新手指引、WiFi按钮")]
        [SerializeField] private Button m_ReturnButton = null;
        [SerializeField] private Button m_HelpButton = null;

        /// <summary>
        /// The icon switches between the two sprites each frame based on DroneMgr.NetworkAlive.
        /// </summary>
        [SerializeField] private Button m_WiFiButton = null;
        [SerializeField] private Image m_WiFiButtonIcon = null;
        [SerializeField] private Sprite m_WiFiOnSprite = null;
        [SerializeField] private Sprite m_WiFiOffSprite = null;
        /// <summary>
        /// Text rewritten every frame by UpdateTipsText according to the current stage.
        /// </summary>
        [SerializeField] private Text m_TipsText = null;
        /// <summary>
        /// Shows the dance name (first 10 characters) and its drone count, or the no-dance text.
        /// </summary>
        [SerializeField, Tooltip("舞步名称和飞机数量")] private Text m_DanceInfoText = null;
        /// <summary>
        /// Shows the remaining dance time as mm:ss while flying.
        /// </summary>
        [SerializeField, Tooltip("舞步时间")] private Text m_DanceTimeText = null;
        /// <summary>
        /// Instant the dance ends: take-off delay plus dance duration after take-off was started;
        /// RefreshDanceTimeText counts down to it.
        /// </summary>
        private DateTime m_DanceDateTime = default(DateTime);
        #endregion

        #region 3.2 定位模式
        /// <summary>
        /// Location mode selector; the panel holds a temporary choice until it is confirmed.
        /// </summary>
        [Header("定位模式")]
        [SerializeField] private Button m_LocationModeButton = null;
        /// <summary>
        /// Shows the committed mode (CurrentLocationMode), not the temporary choice.
        /// </summary>
        [SerializeField] private Image m_LocationModeIcon = null;
        [SerializeField] private Sprite m_QRModeSprite = null;
        [SerializeField] private Sprite m_UWBModeSprite = null;

        /// <summary>
        /// Closed by CheckClickedLocationModePanel when a click lands outside it and outside its
        /// open button.
        /// </summary>
        [SerializeField] private RectTransform m_LocationModePanel = null;
        [SerializeField] private Sprite m_LocationToggleOff = null;
        [SerializeField] private Sprite m_LocationToggleOn = null;

        /// <summary>
        /// The two mode buttons act as a radio pair: UpdateLocationModeButtonAndPanel sets the
        /// sprite and text color of each.
        /// </summary>
        [SerializeField] private Button m_QRLocationButton = null;
        [SerializeField] private Text m_QRLocationButtonText = null;
        [SerializeField] private Button m_UWBLocationButton = null;
        [SerializeField] private Text m_UWBLocationButtonText = null;
        [SerializeField] private Button m_CancelLocationModePanelButton = null;
        [SerializeField] private Button m_ConfirmLocationModePanelButton = null;
        #endregion

        #region 3.3 飞机列表
        /// <summary>
        /// Plane list area; its insets change when the detail panel opens beside it.
        /// </summary>
        [Header("飞机列表")]
        [SerializeField] private RectTransform m_FormationItemsPanel = null;
        /// <summary>
        /// Visible only in the Preparing stage.
        /// </summary>
        [SerializeField, Tooltip("连接路由器提示")] private RectTransform m_EmptyPilotRectTransform = null;
        [SerializeField, Tooltip("路由器修改指引")] private Button m_RouterHelperButton = null;

        /// <summary>
        /// Visible only in the Loading stage.
        /// </summary>
        [SerializeField, Tooltip("获取飞机列表")] private RectTransform m_LoadingPilotRectTransform = null;

        /// <summary>
        /// Visible from UploadDance onwards; holds the grid of formation items.
        /// </summary>
        [SerializeField, Tooltip("显示飞机列表")] private RectTransform m_FormationScrollView = null;
        /// <summary>
        /// Found under the scroll view in OnInit; its spacing narrows when the detail panel opens.
        /// </summary>
        private GridLayoutGroup m_FormationItemsGridLayoutGroup;
        /// <summary>
        /// Non-null once the loading sequence has been started in this visit. The handle is not
        /// cleared when the coroutine ends, so ReconnectToOnlineDevicesAndGotoSelfCheck starts it
        /// at most once until OnClose clears it or the skip button restarts it.
        /// </summary>
        private Coroutine m_WaitSelfCheckTimeOutCoroutine = null;
        /// <summary>
        /// Parent of all formation items; items are read again from its children every frame, so
        /// instantiated ones are picked up without extra bookkeeping.
        /// </summary>
        [SerializeField] private RectTransform m_FormationItemsParent = null;
        /// <summary>
        /// Cloned when more list slots are needed than exist; slots are deactivated, never
        /// destroyed.
        /// </summary>
        [SerializeField] private FormationItem m_FormationItemPrefab = null;
        /// <summary>
        /// Snapshot of all item children, active or not, rebuilt each frame by
        /// ShowOrHideFormationItems.
        /// </summary>
        private FormationItem[] m_FormationItems;

        #endregion

        #region 3.4 飞机详细信息
        [Header("详细信息")]
        [SerializeField] private FormationDetailPanel m_FormationDetailPanel = null;
        /// <summary>
        /// Clicks inside this panel do not count as clicks elsewhere, so editing a plane ID keeps
        /// the detail panel open.
        /// </summary>
        [SerializeField] private RectTransform m_ModifyPlaneIdPanel = null;
        #endregion

        #region 3.5 舞步库、调试、上传等按钮

        /// <summary>
        /// Main action buttons; the current stage decides which are visible.
        /// </summary>
        [Header("舞步库、调试、上传等按钮")]
        [SerializeField, Tooltip("舞步库")] private Button m_StoreButton = null;
        /// <summary>
        /// Looked up from the button's children in OnInit so its color can follow the button's
        /// enabled state.
        /// </summary>
        private Text m_StoreButtonText = null;
        [SerializeField, Tooltip("调试功能")] private Button m_AdjustButton = null;
        private Text m_AdjustButtonText = null;
        [SerializeField, Tooltip("上传舞步")] private Button m_UploadButton = null;
        /// <summary>
        /// Visible only in developer mode; advances the stage without doing the stage's work.
        /// </summary>
        [SerializeField, Tooltip("直接跳过")] private Button m_SkipButton = null;
        /// <summary>
        /// One button for both actions: it lists the take-off path when nothing is flying and the
        /// land path when PilotInFlight is true.
        /// </summary>
        [SerializeField, Tooltip("全部起飞/降落")] private Button m_TakeOffButton = null;
        private Text m_TakeOffButtonText = null;

        #endregion

        #region 3.6 时间同步、起飞、二次确认等按钮

        /// <summary>
        /// Time of the last time-sync broadcast. OnFormationAck also uses it as the reference for
        /// its 200 ms round-trip test and moves it forward on each resend.
        /// </summary>
        private DateTime m_StartTimeSyncDateTime;
        /// <summary>
        /// Absolute take-off instant sent to the planes; the countdown panel is visible while it is
        /// in the future.
        /// </summary>
        private DateTime m_TakeOffDelayDateTime;
        /// <summary>
        /// Five seconds after the take-off instant; past this, the take-off button becomes
        /// clickable again even if nothing is flying.
        /// </summary>
        private DateTime m_ResetButtonsDateTime;
        /// <summary>
        /// Number of planes a sync was sent to; non-zero means a sync is in progress. While it is
        /// non-zero, ACKs are processed and reconnect sweeps are paused.
        /// </summary>
        private int m_StartTimeSyncLinkedPlanesCount;
        private Coroutine m_TimeSyncCompleteAndTakeOffCoroutine = null;
        private Coroutine m_RepeatLandCoroutine = null;
        /// <summary>
        /// Planes that acknowledged time sync within 200 ms, keyed by plane ID. This is the target
        /// set for the aux setup, prepare and take-off commands.
        /// </summary>
        private readonly ConcurrentDictionary<ushort, LinkedPlane> m_TimeSyncDict = new ConcurrentDictionary<ushort, LinkedPlane>();
        /// <summary>
        /// Sync deadline: the broadcast time plus m_TimeSyncTimeout seconds.
        /// </summary>
        private DateTime m_TimeSyncDateTime;
        private readonly byte m_TimeSyncTimeout = 10;

        /// <summary>
        /// Wired to the same handler as the WiFi button, so it opens the system WiFi settings.
        /// </summary>
        [SerializeField, Tooltip("连接飞机")] private Button m_ConnectButton = null;
        /// <summary>
        /// Both "re" buttons call the first-time handlers, so they share all of their checks.
        /// </summary>
        [SerializeField, Tooltip("重新上传")] private Button m_ReUploadButton = null;
        [SerializeField] private Text m_ReUploadButtonText = null;
        [SerializeField] private Button m_ReTakeOffCheckButton = null;
        [SerializeField] private Text m_ReTakeOffCheckButtonText = null;
        [SerializeField, Tooltip("起飞检查")] private Button m_TakeOffCheckButton = null;

        #endregion

        #region  3.7 基站标定
        [Header("基站标定")]
        [SerializeField] private Button m_StationButton = null;

        [SerializeField, Tooltip("基站正常图标")] private Sprite m_StationNormalSprite = null;
        [SerializeField, Tooltip("基站异常图标")] private Sprite m_StationAbnormalSprite = null;
        #endregion

        #region 3.8 小对话框、大对话框
        [Header("编队飞行界面对话框")]
        [SerializeField, Tooltip("小对话框")] private FormationSmallDialog m_FormationSmallDialog = null;
        /// <summary>
        /// Large dialog reused for upload progress and results, the check progress and results, and
        /// time sync; each call to RefreshLargeDialog replaces its content.
        /// </summary>
        [SerializeField, Tooltip("大对话框")] private FormationLargeDialog m_FormationLargeDialog = null;
        #endregion

        #region 3.9 起飞倒计时

        [Header("起飞倒计时")]
        [SerializeField] private RectTransform m_TakeOffCountDownPanel = null;
        [SerializeField] private Text m_TakeOffCountDownText = null;

        #endregion

        #region 3.10 测试功能

        [Header("测试功能")]
        [SerializeField] private RectTransform m_TestPanel = null;
        [SerializeField] private Button m_TestQRButton = null;
        /// <summary>
        /// Overrides m_UploadTimeout; any non-integer entry falls back to 20.
        /// </summary>
        [SerializeField] private InputField m_UploadTimeoutInputField = null;
        [SerializeField] private Text m_NetDeviceText = null;
        [SerializeField] private Text m_UdpPlaneText = null;
        /// <summary>
        /// Mirrors the last QR switch sent to the planes, so the test button color matches it;
        /// flipped by the test button and set by the location mode confirm.
        /// </summary>
        private bool m_TestQRSwitchOn;

        #endregion

        #endregion

        #region 1 管理器

        /// <summary>
        /// Shortcut to the drone manager that owns the network device and connected plane
        /// dictionaries used throughout.
        /// </summary>
        private DroneManager DroneManager => GameEntry.DroneMgr;

        #endregion
        #region 2 系统事件

        #region 2.1 事件和状态机相关事件

        /// <summary>
        /// Runs once per form instance, so listeners added here are not duplicated when the form
        /// opens again.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // The true argument includes inactive children, since the scroll view can be hidden at
            // this point.
            m_FormationItemsGridLayoutGroup = m_FormationScrollView.GetComponentInChildren<GridLayoutGroup>(true);
            m_StoreButtonText = m_StoreButton.GetComponentInChildren<Text>();
            m_AdjustButtonText = m_AdjustButton.GetComponentInChildren<Text>();
            m_TakeOffButtonText = m_TakeOffButton.GetComponentInChildren<Text>();

            // Bound once here and never removed; OnOpen and OnClose leave the buttons alone.
            ButtonsAddListener();
        }



        /// <summary>
        /// Setup order matters: the procedure must be captured before its dance, folder and mode
        /// are read, and the ACK listeners must exist before any upload or sync can start.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            #region 填充数据

            // m_ProcedureMain stays at its previous value if the current procedure is not
            // ProcedureMain; OnClose sets it to null, so the following dereferences need a
            // ProcedureMain here.
            if (GameEntry.Procedure.CurrentProcedure != null && GameEntry.Procedure.CurrentProcedure is ProcedureMain)
            {
                m_ProcedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
            }
            // Every newly connected device is sent the QR switch matching the current mode;
            // OnClose removes this subscription.
            GameEntry.Event.Subscribe(ConnectedDeviceEventArgs.EventId, OnDroneConnected);
            m_FormationDetailPanel.CloseFormationDetailPanelEvent += OnCloseFormationDetailPanelEvent;
            DroneManager.RefreshCurrentAppMode(AppMode.Formation);
            // Starts the 3 s timer after which CloseLoadingFormWhenTimeout fires the
            // loading-finished event.
            m_CloseLoadingFormDateTime = DateTime.Now;
            // Clears drag and click flags left over from the previous visit, so the first click is
            // not misread.
            m_DraggingFormationItemsPanel = m_ClickBlankSpace = false;
            AddOrRemoveEventTrigger(true);

            // 获取舞步
            m_DanceStepFolderPath = m_ProcedureMain.DanceStepFolderPath;
            // Snapshot of the selected dance; RefreshDanceInfoText keeps it in sync with the
            // procedure in the early stages.
            m_StoreDanceStepInfo = m_ProcedureMain.DanceStepInfo;

            // 上传舞步
            ResetBroadOrUploadDatas();

            // 监听手机端发过来的消息
            CreateOrDisposeAckListeners(true);

            // 读取二维码和UWB定位模式,获取舞步,向飞机发送二维码模式开/关消息

            CurrentLocationMode = m_TempModeInLocationPanel = m_ProcedureMain.LocationMode;
            // The false argument closes the mode panel; the temporary choice starts equal to the
            // stored mode.
            UpdateLocationModeButtonAndPanel(false, m_TempModeInLocationPanel);

            // Test switch starts in step with the mode: QR mode means the QR switch is on.
            m_TestQRSwitchOn = CurrentLocationMode == LocationMode.QR;
            StoreMode storeMode = m_ProcedureMain.StoreMode;
            // Loads the dance list for the store mode and location mode; the dance-to-mode check
            // in GetAllDeviceFlowPositionAndRotationStatus reads this list.
            GameEntry.ExternalData.LoadDanceStepInfos(storeMode, CurrentLocationMode);
            // Only the manager's LinkedPlane gets the QR and avoidance message here; planes that
            // connect later get it through OnDroneConnected.
            LinkedPlane zeroLinkedPlane = DroneManager.LinkedPlane;
            if (zeroLinkedPlane != null)
            {
                NetDevice netDevice = zeroLinkedPlane.NetDevice;
                bool switchQROn = (CurrentLocationMode == LocationMode.QR);
                // Fire-and-forget async call; the messages go out after its internal delays while
                // OnOpen continues.
                SendSwitchQRAndAvoidanceMavlinkMsg(netDevice, switchQROn);
            }

            // 关闭自动避障设置
            if (GameEntry.Setting.GetBool("AutoAvoidance", false))
            {
                // Turns the stored AutoAvoidance setting off and saves it right away, so it
                // persists past this screen.
                GameEntry.Setting.SetBool("AutoAvoidance", false);
                GameEntry.Setting.Save();
            }

            // 向已发现的飞机发送试图建立连接命令
            ConnectToOnlineDevicesWhenOpenForm();

            // 初始化自检刷新界面的状态-先按照当前网络中飞机的数量确定显示的状态，没有飞机则重连等待；有飞机：判断是否相同，不同则显示等待界面
            if (DroneManager.NetDeviceDict.Count == 0)
            {
                // With no devices the screen waits in Preparing;
                // ReconnectToOnlineDevicesAndGotoSelfCheck starts the loading sequence once
                // devices appear.
                m_WaitSelfCheckTimeOutCoroutine = null;
                UpdateFormationFormByFormationProgress(FormationProgress.Preparing);
                // Default time; while the network holds no devices, each frame resets it to the
                // current time anyway.
                m_ReConnectIntervalDateTime = default(DateTime);
            }
            else
            {
                // Devices already exist, so the Loading stage starts at once and UploadDance
                // follows after the wait.
                m_WaitSelfCheckTimeOutCoroutine = StartCoroutine(WaitSelfCheckTimeOut());
                // The connect attempt above has just run, so the next sweep waits a full interval.
                m_ReConnectIntervalDateTime = DateTime.Now;
            }

            // 关闭提示对话框
            m_FormationSmallDialog.CloseDialog();
            m_FormationLargeDialog.CloseDialog();

            // 隐藏起飞检查面板
            ShowOrHideTakeOffCheckPanel(false);
            // 初始化飞机摆放顺序面板
            m_PlacementPanel.Initialize();
            // 起飞延时的初始值
            m_TakeOffDelayValue = m_TakeOffDelayMinValue;
            // 隐藏起飞延时面板
            ShowOrHideModifyTakeOffDelayPanel(false);
            // 把飞机列表底框的面积设置为固定值
            UpdateFormationItemsAndDetailPanelArea(false, null);
            // 清空定位方式切换、飞指令相关数据
            m_DanceDateTime = m_ResetButtonsDateTime = m_StartTimeSyncDateTime = m_TimeSyncDateTime = m_TakeOffDelayDateTime = default;
            // Clears take-off, sync and abnormal-status state so nothing from a previous flight
            // shows as pending or already tipped.
            m_ClickAllTakeOff = false;
            m_AbnormalStatusDict.Clear();
            m_TimeSyncDict.Clear();
            m_StartTimeSyncLinkedPlanesCount = 0;
            PilotInFlight = false;
            m_UpdateTimes = 0;

            // Resets the test override back to 20 s on every open and shows it in the test field.
            m_UploadTimeout = 20;
            m_UploadTimeoutInputField.text = $"{m_UploadTimeout}";

            #endregion
        }

        /// <summary>
        /// Per-frame polling; the order of the calls below matters. PilotInFlight is refreshed
        /// before the steps that read it, the plane list and items are rebuilt before the check
        /// flags read them, and disconnects are recorded before the upload completion check of the
        /// same frame.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // m_UpdateTimes is passed by reference and is reset to 0 whenever the list area
            // changes, which restarts this grid refresh.
            RefreshGridLayoutGroup(m_FormationItemsParent, ref m_UpdateTimes);

            // Fires the loading-finished event once, 3 s after open.
            CloseLoadingFormWhenTimeout();
            RefrshTakeOffButtonSpriteAndText();
            ReconnectToOnlineDevicesAndGotoSelfCheck();

            UpdateWiFiButtonSprite();
            UpdateStationButtonSprite();

            UpdateTipsText();

            RefreshDanceInfoText();
            RefreshDanceTimeText();
            RefreshTakeOffCountDownPanel();
            RefreshButtonsRaycastTargetByPilotInFlightStatus();
            // Rebuilds m_SortedLinkedPlanes and the formation items; later steps in this frame use
            // them.
            ShowOrHideFormationItems();
            // Recomputes the check flags every frame and, in TakeOffCheck, opens the result dialog
            // once the number report has finished.
            GetTakeOffCheckResult();
            RefreshAbnormalStatusWhenFlying();
            UpdateFormationItemsBackgroundWhenClickedBlankSpace();
            // The detail panel gets the current mode and the selected item each frame only while
            // it is open.
            if (m_FormationDetailPanel.gameObject.activeSelf)
                m_FormationDetailPanel.OnUpdate(CurrentLocationMode, m_SelectedFormationItem);
            if (m_PlacementPanel.gameObject.activeSelf)
                m_PlacementPanel.OnUpdate();

            CheckClickedLocationModePanel(); // 检测是否点击到了定位模式切换面板外

            // Records, for the current upload phase, the planes that dropped their connection,
            // before CheckSortedLinkedPlaneList counts responses.
            RefreshSortedLinkedPlaneList();
            CheckSortedLinkedPlaneList();
            OpenTimeSyncDialogWhenTimeSyncComplete();

            // 显示一些调试按钮
            bool active = GameEntry.DroneMgr.DeveloperMode;
            // Compares first, so SetActive is called only when the state actually changes.
            if (m_SkipButton.gameObject.activeSelf != active)
            {
                m_SkipButton.gameObject.SetActive(active);
            }
            if (m_TestPanel.gameObject.activeSelf != active)
            {
                m_TestPanel.gameObject.SetActive(active);
            }
            if (active)
            {
                RefreshTestQRButtonColor();
                UpdateNetDeviceText();
                UpdateUdpPlaneText();
            }
        }

        protected override void OnCover()
        {
            base.OnCover();
            // Fades the form to 0.3 s when another form covers it; OnReveal fades it back in.
            FadeOutAlpha(0.3f);
        }

        protected override void OnReveal()
        {
            base.OnReveal();
            FadeInAlpha(0.3f);
        }

        /// <summary>
        /// Teardown mirrors OnOpen: unsubscribe, remove listeners and triggers, stop every
        /// coroutine and reset shared state, so a later open starts clean.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            #region 清空数据

            GameEntry.Event.Unsubscribe(ConnectedDeviceEventArgs.EventId, OnDroneConnected);
            m_FormationDetailPanel.CloseFormationDetailPanelEvent -= OnCloseFormationDetailPanelEvent;

            // Current game FormationGame gives AppMode.Other, any other case AppMode.Formation;
            // DisconnectAllDevicesWhenClickReturnButton uses the same rule.
            AppMode appMode = (m_ProcedureMain != null && m_ProcedureMain.CurrentGame is FormationGame) ? AppMode.Other : AppMode.Formation;
            DroneManager.RefreshCurrentAppMode(appMode);
            AddOrRemoveEventTrigger(false);
            m_CloseLoadingFormDateTime = default(DateTime);
            m_ReConnectIntervalDateTime = default(DateTime);

            // Resets the dance to the default struct, so its fileId is empty until the next open
            // reads the procedure again.
            m_StoreDanceStepInfo = default(DanceStepInfo);
            m_DanceDateTime = m_ResetButtonsDateTime = m_StartTimeSyncDateTime = m_TimeSyncDateTime = m_TakeOffDelayDateTime = default;
            // Clears all upload dictionaries while the ACK listeners are still registered; the
            // next line removes them.
            ResetBroadOrUploadDatas();
            CreateOrDisposeAckListeners(false);

            // Later calls that read the procedure during this visit would find null;
            // RefreshDanceInfoText fetches it again if the form keeps updating.
            m_ProcedureMain = null;

            // Closes the mode panel, leaving only the icon and the station button state behind.
            UpdateLocationModeButtonAndPanel(false, m_TempModeInLocationPanel);

            // Each coroutine is stopped if running and its handle cleared, so OnOpen and the
            // handlers see no stale handles.
            if (m_WaitSelfCheckTimeOutCoroutine != null)
            {
                StopCoroutine(m_WaitSelfCheckTimeOutCoroutine);
            }
            m_WaitSelfCheckTimeOutCoroutine = null;
            if (m_TimeSyncCompleteAndTakeOffCoroutine != null)
            {
                StopCoroutine(m_TimeSyncCompleteAndTakeOffCoroutine);
            }
            m_TimeSyncCompleteAndTakeOffCoroutine = null;
            if (m_RepeatLandCoroutine != null)
            {
                StopCoroutine(m_RepeatLandCoroutine);
            }
            m_RepeatLandCoroutine = null;

            // 关闭提示对话框
            m_FormationSmallDialog.CloseDialog();
            m_FormationLargeDialog.CloseDialog();

            // 关闭起飞检查面板
            ShowOrHideTakeOffCheckPanel(false);
            // 关闭飞机摆放顺序面板
            m_PlacementPanel.Shutdown();
            // 起飞延时的初始值
            m_TakeOffDelayValue = m_TakeOffDelayMinValue;
            // 隐藏起飞延时面板
            ShowOrHideModifyTakeOffDelayPanel(false);

            // 清空定位方式切换、飞指令相关数据
            m_ClickAllTakeOff = false;
            m_AbnormalStatusDict.Clear();
            m_TimeSyncDict.Clear();
            m_StartTimeSyncLinkedPlanesCount = 0;

            // Shuts down every item, active or not; the item objects stay as children for reuse on
            // the next open.
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                m_FormationItems[i].Shutdown();
            }
            // Dropped so no command path can use planes from this visit after the form closes.
            m_SortedLinkedPlanes = null;

            #endregion
        }

        #endregion

        #region 2.2 Event Trigger 事件（点击飞机列表面板下方的空白处后需要调整飞机列表面板、详细信息面板的区域）
        /// <summary>
        /// Must be called with true on open and false on close with the same handlers, otherwise
        /// clicks would reach a closed form or be handled twice.
        /// </summary>
        private void AddOrRemoveEventTrigger(bool addEventTrigger)
        {
            // The scroll view's Image carries the triggers, so clicks and drags on the list
            // background reach these handlers.
            Image formationScrollViewImage = m_FormationScrollView.GetComponent<Image>();
            if (addEventTrigger)
            {
                // Any click on the background marks a blank-space click; the detail panel closes
                // on the next OnUpdate.
                m_Background.AddEventTriggerEvent(EventTriggerType.PointerClick, OnBackgroundPointerClick);

                formationScrollViewImage.AddEventTriggerEvent(EventTriggerType.PointerClick, OnFormationItemsPanelPointerClick);
                formationScrollViewImage.AddEventTriggerEvent(EventTriggerType.BeginDrag, OnFormationItemsPanelBeginDrag);
                formationScrollViewImage.AddEventTriggerEvent(EventTriggerType.Drag, OnFormationItemsPanelDrag);
                formationScrollViewImage.AddEventTriggerEvent(EventTriggerType.EndDrag, OnFormationItemsPanelEndDrag);
            }
            else
            {
                m_Background.RemoveEventTriggerEvent(EventTriggerType.PointerClick, OnBackgroundPointerClick);

                formationScrollViewImage.RemoveEventTriggerEvent(EventTriggerType.PointerClick, OnFormationItemsPanelPointerClick);
                formationScrollViewImage.RemoveEventTriggerEvent(EventTriggerType.BeginDrag, OnFormationItemsPanelBeginDrag);
                formationScrollViewImage.RemoveEventTriggerEvent(EventTriggerType.Drag, OnFormationItemsPanelDrag);
                formationScrollViewImage.RemoveEventTriggerEvent(EventTriggerType.EndDrag, OnFormationItemsPanelEndDrag);
            }
        }

        #region 调整飞机列表面板相关变量和方法

        /// <summary>
        /// Set by begin-drag and drag and cleared on end-drag. While it is set, clicks on the list
        /// background are ignored, so a scroll does not close the detail panel.
        /// </summary>
        private bool m_DraggingFormationItemsPanel = false;
        /// <summary>
        /// Set by background and list clicks; UpdateFormationItemsBackgroundWhenClickedBlankSpace
        /// consumes it in the same or next frame and clears it.
        /// </summary>
        private bool m_ClickBlankSpace = false;

        /// <summary>
        /// Records the click only; all layout and drone commands happen in OnUpdate.
        /// </summary>
        private void OnBackgroundPointerClick(BaseEventData baseEventData)
        {
            // 设置OnUpdate中点击了其它地方,在OnUpdate中关闭详细信息面板并恢复界面
            m_ClickBlankSpace = true;
        }

        /// <summary>
        /// Click on empty list space, only counted when no drag is in progress.
        /// </summary>
        private void OnFormationItemsPanelPointerClick(BaseEventData baseEventData)
        {

            if (m_DraggingFormationItemsPanel)
            {
                return; // 滑动过一次之后就得拒绝响应点击事件
            }

            m_ClickBlankSpace = true;
        }

        private void OnFormationItemsPanelBeginDrag(BaseEventData baseEventData)
        {
            m_DraggingFormationItemsPanel = true;
        }

        private void OnFormationItemsPanelDrag(BaseEventData baseEventData)
        {
            m_DraggingFormationItemsPanel = true;
        }

        private void OnFormationItemsPanelEndDrag(BaseEventData baseEventData)
        {
            m_DraggingFormationItemsPanel = false;
        }

        #endregion

        #endregion

        #region 2.3 监听飞机发来的文件上传验证ACK消息、队形命令反馈ACK消息

        /// <summary>
        /// The stored delegates are the handles RemoveListener needs, so create and dispose must
        /// alternate; disposing also nulls them.
        /// </summary>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                // File-response ACKs drive the upload state machine; formation ACKs carry the yaw
                // results and the time-sync replies.
                m_OnFileResponse = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_file_response_info_t>(OnFileResponse, false);
                m_OnFormationAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_formation_cmd_ack_t>(OnFormationAck, false);
            }
            else
            {
                CommunicationMgr.MavLink.RemoveListener<mavlink_file_response_info_t>(m_OnFileResponse, false);
                CommunicationMgr.MavLink.RemoveListener<mavlink_formation_cmd_ack_t>(m_OnFormationAck, false);

                m_OnFileResponse = null;
                m_OnFormationAck = null;
            }
        }

        /// <summary>
        /// Delegate returned by AddMLMsgListener, kept so the same delegate can be removed in
        /// OnClose.
        /// </summary>
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFormationAck = null;
        /// <summary>
        /// Handles two command types from the same ACK message and ignores every other command
        /// value.
        /// </summary>
        private void OnFormationAck(mavlink_formation_cmd_ack_t t, EndPoint endPoint)
        {
            #region 向飞机发送的定桩命令的反馈消息：记录每架飞机的定桩结果
            // Records the per-plane yaw-set result only when the dictionary exists and already
            // holds that plane ID; otherwise the result is only logged.
            if (t.cmd == (byte)MAV_FORM_CMD.CMD_SET_TARGET_YAW)
            {
                if (m_AllDeviceDirectionNormals != null && m_AllDeviceDirectionNormals.ContainsKey(t.id))
                {
                    m_AllDeviceDirectionNormals[t.id] = t.result;
                }
                Debug.Log($"{t.id}:定桩结果{t.result}");
            }
            #endregion

            #region 授时后飞机发来的ACK：接收消息前或者飞控返回的Sn和PlaneID是否为NetDevice上的Sn,PlaneID,如果不等则需要根据新的Sn,PlaneID更新飞机列表Drone的Key
            // Time-sync ACKs count only while a sync is in progress; after completion or cancel
            // the count is 0 and late ACKs are ignored.
            if (t.cmd == (ushort)MAV_FORM_CMD.CMD_TIME_SYNC && m_StartTimeSyncLinkedPlanesCount > 0)
            {
                // Snapshot of the connected planes so the lookup is not affected by changes to the
                // dictionary made during it.
                LinkedPlane[] linkedPlanes = DroneManager.UdpPlaneDict.Values.ToArray();
                ushort planeId = t.id;
                // Finds the plane by the plane ID in the ACK; ACKs from planes no longer in the
                // dictionary are dropped.
                int index = linkedPlanes == null || linkedPlanes.Length == 0 ? -1 : Array.FindIndex(linkedPlanes, plane => plane.PlaneID == planeId);
                if (index < 0)
                {
                    return;
                }
                LinkedPlane linkedPlane = linkedPlanes[index];

                // Round-trip test against the last broadcast. Example: broadcast at T, ACK at
                // T+150 ms is within 200 ms, so the plane is recorded. An ACK at T+250 ms triggers
                // a resend to this plane with a fresh timestamp, and the reference moves to T+250,
                // so that plane's next ACK within 200 ms is recorded.
                TimeSpan timeSpan = DateTime.Now - m_StartTimeSyncDateTime;
                byte msDelayCanSend = 200;
                if (timeSpan.TotalMilliseconds > msDelayCanSend)
                {
                    // Moving the reference also restarts the 200 ms window for ACKs of other
                    // planes that arrive after this resend.
                    m_StartTimeSyncDateTime = DateTime.Now; // 防止UDP命令丢失
                    // 64-bit millisecond timestamp split into two 32-bit halves: high holds bits
                    // 32 to 63, low holds bits 0 to 31. The low half can become negative after the
                    // int cast, and the receiver rebuilds the value from the two halves.
                    ulong delayHighLowBits = DateTimeUtility.GetMillisecond(m_StartTimeSyncDateTime); // 1970年1月1日凌晨12点到现在的时间
                    int delayHigh = (int)(delayHighLowBits >> 32);
                    int delayLow = (int)(delayHighLowBits & 0xFFFFFFFF);

                    mavlink_formation_cmd_t cmd_TimeSync = CommunicationMgr.MavLink.GetFormationCmd_TIME_SYNC(delayHigh, delayLow, planeId, planeId, 1);
                    // Unicast to the one slow plane rather than a new broadcast.
                    linkedPlane.TCP_SendML(cmd_TimeSync, true);
                }
                else
                {
                    // TryAdd ignores repeated ACKs from the same plane, so the success count
                    // cannot exceed the number of distinct planes.
                    m_TimeSyncDict.TryAdd(planeId, linkedPlane);
                }
            }
            #endregion
        }

        #endregion

        #region 2.4 未响应的命令处理

        /// <summary>
        /// 当飞机连接后下载舞步文件前发送开/关二维码定位、关闭避障命令
        /// </summary>
        /// <param name="netDevice">飞机设备</param>
        /// <param name="switchQROn">开/关二维码定位</param>
        private async void SendSwitchQRAndAvoidanceMavlinkMsg(NetDevice netDevice, bool switchQROn)
        {
            // Waits 700 ms after the call (for OnDroneConnected, after the connect event) before
            // the first message to the device.
            await Task.Delay(700);

            // Gap in milliseconds between successive messages to the same device.
            byte delayTime = 100;
            ushort planeId = netDevice.PlaneID;

            // QR on in QR mode and off in UWB mode; the caller decides.
            mavlink_plane_command_t switches = CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(switchQROn, planeId);
            CommunicationMgr.TCP.SendMavlinkMsg(switches, netDevice, true);
            await Task.Delay(delayTime);

            // Avoidance is disabled for every device this method runs for, whatever the mode.
            mavlink_formation_cmd_t disableAvoidance = CommunicationMgr.MavLink.GetFormationCmd_Disable_Avoidance(planeId, planeId, 0);
            CommunicationMgr.TCP.SendMavlinkMsg(disableAvoidance, netDevice, true);

            #region  发送开二维码定位后，发送UWB定位命令
            // Read after the delays, so a mode change made in the meantime is used here.
            if (CurrentLocationMode == LocationMode.UWB)
            {
                // Aux setup is skipped while any plane is in flight, so a reconnecting plane does
                // not change the setup of a running show.
                if (!DroneManager.PilotInFlight(true))
                {
                    await Task.Delay(delayTime);

                    // Gets the ID range of the fleet; the aux setup goes to the whole range, not
                    // just this device.
                    DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
                    // Carries the procedure's yaw; the remaining numeric arguments are passed as
                    // fixed values.
                    mavlink_formation_cmd_t aux_SETUP_PositionsFly = CommunicationMgr.MavLink.GetFormationCmd_AUX_SETUP(startId, endId, 0, 0, 0, m_ProcedureMain.Yaw, 0);
                    // Group cast to all connected planes, sent once per device connect in UWB
                    // mode.
                    DroneManager.TCP_GroupCastML(aux_SETUP_PositionsFly, true);
                }
            }
            #endregion
        }

        /// <summary>
        /// 打开界面时向在线但未连接的飞机发起连接
        /// </summary>
        private void ConnectToOnlineDevicesWhenOpenForm()
        {
            // Connect attempt on open; the same filter is reused by the periodic sweep.
            foreach (var item in DroneManager.NetDeviceDict)
            {
                NetDevice netDevice = item.Value;
                // Only devices with BindClient 255, state NotConncet and WiFiMode 2 get a connect
                // attempt; all others are left as they are.
                if (netDevice != null && netDevice.BindClient == 255 && netDevice.ConncetState == ConncetState.NotConncet && netDevice.WiFiMode == 2)
                {
                    DroneManager.TryConnect(netDevice);
                }
            }
        }

        /// <summary>
        /// 定时向在线但未连接的飞机重新发起连接，并在准备状态下进入自检
        /// </summary>
        private void ReconnectToOnlineDevicesAndGotoSelfCheck()
        {
            // With an empty network the timer is pushed forward every frame, so the first sweep
            // after devices appear waits a full interval.
            if (DroneManager.NetDeviceDict.Count <= 0)
            {
                m_ReConnectIntervalDateTime = DateTime.Now;
                return;
            }

            // Sweeps at most once per m_ReConnectIntervalTime seconds and never while a time sync
            // is in progress, so connect traffic does not compete with the sync ACKs.
            if ((DateTime.Now - m_ReConnectIntervalDateTime).TotalSeconds >= m_ReConnectIntervalTime && m_StartTimeSyncLinkedPlanesCount == 0)
            {
                m_ReConnectIntervalDateTime = DateTime.Now;
                foreach (var item in DroneManager.NetDeviceDict)
                {
                    NetDevice netDevice = item.Value;
                    if (netDevice != null && netDevice.BindClient == 255 && netDevice.ConncetState == ConncetState.NotConncet && netDevice.WiFiMode == 2)
                    {
                        DroneManager.TryConnect(netDevice);
                    }
                }
            }

            // Starts the Loading-to-UploadDance sequence on the first frame that devices exist
            // while still in Preparing.
            if (m_WaitSelfCheckTimeOutCoroutine == null && CurrentFormationProgress == FormationProgress.Preparing)
            {
                m_WaitSelfCheckTimeOutCoroutine = StartCoroutine(WaitSelfCheckTimeOut());
            }
        }

        #endregion

        #region 2.5 二维码定位/UWB定位切换相关
        /// <summary>
        /// Sends the QR and avoidance setup for the current location mode to each newly connected
        /// device.
        /// </summary>
        private void OnDroneConnected(object sender, GameEventArgs e)
        {
            // 获取飞机信息，向飞机发送按当前的定位方式开/关二维码指令。
            NetDevice netDevice = (e as ConnectedDeviceEventArgs).NetDevice;
            bool switchQROn = (CurrentLocationMode == LocationMode.QR);
            SendSwitchQRAndAvoidanceMavlinkMsg(netDevice, switchQROn);
        }

        /// <summary>
        /// 二维码定位/UWB定位切换
        /// </summary>
        private void CheckClickedLocationModePanel()
        {
            // Closes the mode panel on a mouse-down that hits neither the panel, its children nor
            // the open button.
            if (!m_LocationModePanel.gameObject.activeSelf)
            {
                return;
            }
            if (!Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }

            // Compares GameObject hash codes to identify the clicked object.
            int clickedGameObjectHashCode = InputUtility.GetClickedGameObjectHashCode();

            int locationModeButtonGameObjectHashCode = m_LocationModeButton.gameObject.GetHashCode();
            // A click on the open button is ignored here, so the button's own handler decides what
            // the panel does.
            if (clickedGameObjectHashCode == locationModeButtonGameObjectHashCode)
            {
                return;
            }

            int locationModePanelGameObjectHashCode = m_LocationModePanel.gameObject.GetHashCode();
            if (clickedGameObjectHashCode == locationModePanelGameObjectHashCode)
            {
                return;
            }

            // Clicks on the option buttons inside the panel keep it open.
            if (InputUtility.CheckClickedIsChildren(m_LocationModePanel.gameObject, clickedGameObjectHashCode))
            {
                return;
            }

            m_LocationModePanel.gameObject.SetActive(false);
        }
        #endregion

        #endregion

        #region 3处理界面上绑定的事件

        #region 3.1 返回、新手指引、WiFi按钮

        /// <summary>
        /// Wires every button once; called from OnInit only.
        /// </summary>
        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_HelpButton.onClick.AddListener(OnHelpButtonClickEvent);
            m_WiFiButton.onClick.AddListener(OnWiFiButtonClickEvent);
            m_RouterHelperButton.onClick.AddListener(OnRouterHelperButtonClickEvent);

            m_LocationModeButton.onClick.AddListener(OnLocationModeButtonClickEvent);
            m_UWBLocationButton.onClick.AddListener(OnUWBLocationButtonClickEvent);
            m_QRLocationButton.onClick.AddListener(OnQRLocationButtonClickEvent);
            m_CancelLocationModePanelButton.onClick.AddListener(OnCancelLocationModePanelButtonClickEvent);
            m_ConfirmLocationModePanelButton.onClick.AddListener(OnConfirmLocationModePanelButtonClickEvent);

            m_StoreButton.onClick.AddListener(OnStoreButtonClickEvent);
            m_AdjustButton.onClick.AddListener(OnAdjustButtonClickEvent);
            m_UploadButton.onClick.AddListener(OnUploadButtonClickEvent);
            m_SkipButton.onClick.AddListener(OnSkipButtonClickEvent);
            m_TakeOffButton.onClick.AddListener(OnTakeOffButtonClickEvent);

            // The connect button and the WiFi button share one handler.
            m_ConnectButton.onClick.AddListener(OnWiFiButtonClickEvent);
            m_ReUploadButton.onClick.AddListener(OnReUploadButtonClickEvent);
            m_ReTakeOffCheckButton.onClick.AddListener(OnReTakeOffCheckButtonClickEvent);
            m_TakeOffCheckButton.onClick.AddListener(OnTakeOffCheckButtonClickEvent);


            m_StationButton.onClick.AddListener(OnStationButtonClickEvent);

            m_CloseTakeOffCheckPanelButton.onClick.AddListener(OnCloseTakeOffCheckPanelButtonClickEvent);
            m_ConfirmPlacementButton.onClick.AddListener(OnConfirmPlacementButtonClickEvent);

            // Restricts the field to integers; range clamping happens at end of edit.
            m_TakeOffDelayInputField.contentType = InputField.ContentType.IntegerNumber;
            m_TakeOffDelayInputField.onEndEdit.AddListener(OnTakeOffDelayInputFieldEndEdit);
            m_CancelModifyTakeOffDelayButton.onClick.AddListener(OnCancelModifyTakeOffDelayButtonClickEvent);
            m_ConfirmModifyTakeOffDelayButton.onClick.AddListener(OnConfirmModifyTakeOffDelayButtonClickEvent);

            m_TestQRButton.onClick.AddListener(OnTestQRButtonClickEvent);
            m_UploadTimeoutInputField.onEndEdit.AddListener(OnUploadTimeoutInputFieldEndEdit);
        }

        /// <summary>
        /// While flying, only an info dialog with no action is shown; otherwise a confirm dialog
        /// disconnects the planes and leaves the screen.
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            if (PilotInFlight)
            {
                UIExtension.OpenDialog(GameEntry.UI,
                    content: new DialogParams()
                    {
                        Mode = 1,
                        Title = GameEntry.Localization.GetString("20015"),
                        Message = GameEntry.Localization.GetString("90025"),
                        ConfirmText = GameEntry.Localization.GetString("20052")
                    });
            }
            else
            {
                UIExtension.OpenDialog(GameEntry.UI,
                    content: new DialogParams()
                    {
                        Mode = 2,
                        Title = GameEntry.Localization.GetString("20015"),
                        Message = GameEntry.Localization.GetString("60102"),
                        ConfirmText = GameEntry.Localization.GetString("90002"),
                        CancelText = GameEntry.Localization.GetString("90001"),
                        OnClickConfirm = delegate (object userData)
                        {
                            // The procedure is read again at confirm time, not taken from the
                            // field, because the dialog may be answered later.
                            if (GameEntry.Procedure.CurrentProcedure != null)
                            {
                                ProcedureMain procedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
                                if (procedureMain != null)
                                {
                                    // In FormationGame the app returns to the menu; otherwise only
                                    // this form closes with a 0.3 s fade. In both cases the planes
                                    // are disconnected first.
                                    if (procedureMain.CurrentGame is FormationGame)
                                    {
                                        // 先返回成功，回到学习界面，再向飞机发送指令
                                        DisconnectAllDevicesWhenClickReturnButton();
                                        procedureMain.GotoMenu();
                                    }
                                    else
                                    {
                                        // 先返回成功，回到选游戏界面，再向飞机发送指令
                                        DisconnectAllDevicesWhenClickReturnButton();
                                        Close(true, 0.3f);
                                    }
                                }
                            }
                        }
                    });
            }
        }

        private void OnHelpButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.Draw);
        }

        /// <summary>
        /// Stops the number report first, so no light commands follow the disconnects.
        /// </summary>
        private void DisconnectAllDevicesWhenClickReturnButton()
        {
            StopLinkedPlanesReportNumber();
            // Same rule as OnClose: FormationGame gives Other, any other case Formation.
            AppMode appMode = (m_ProcedureMain != null && m_ProcedureMain.CurrentGame is FormationGame) ? AppMode.Other : AppMode.Formation;
            for (int i = 0; m_SortedLinkedPlanes != null && i < m_SortedLinkedPlanes.Length; i++)
            {
                LinkedPlane sortedLinkedPlane = m_SortedLinkedPlanes[i];
                // Only when the mode is Formation are the planes sent QR off and disconnected; in
                // FormationGame they stay connected.
                if (sortedLinkedPlane != null && sortedLinkedPlane.NetDevice != null && appMode == AppMode.Formation)//非正常退出编队界面，需要发送定位切换指令
                {
                    mavlink_plane_command_t switches = CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(false, sortedLinkedPlane.PlaneID);
                    sortedLinkedPlane.TCP_SendML(switches, true);

                    // Disconnect is sent right after the QR off message to the same plane.
                    DroneManager.Disconnect(sortedLinkedPlane.NetDevice, (byte)UDPQuitReason.Normal);
                }
            }
        }

        private void OnWiFiButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        private void OnRouterHelperButtonClickEvent()
        {
            URLUtility.OpenURL("https://jingyan.baidu.com/article/48a42057416c54a9242504e1.html");
        }

        /// <summary>
        /// Fewer than 4 known stations, or a null station array, shows the abnormal icon without
        /// running the full check.
        /// </summary>
        private void UpdateStationButtonSprite()
        {
            StationMessage.UWBSystemInfos uwbSystemInfos = GameEntry.StationModule.UWBSystemInfos;
            bool existNormalStation = uwbSystemInfos.StationInfos != null && uwbSystemInfos.StationInfos.Length >= 4;
            if (!existNormalStation)
            {
                m_StationButton.image.overrideSprite = m_StationAbnormalSprite;
                return;
            }

            (bool s1, bool s2, bool s3, bool s4, bool m1, bool m2) = GameEntry.StationModule.CheckAllStationStatus();
            // All four station flags and both other flags must be true for the normal icon.
            bool allNormal = s1 && s2 && s3 && s4 && m1 && m2;

            m_StationButton.image.overrideSprite = allNormal ? m_StationNormalSprite : m_StationAbnormalSprite;
        }

        private void UpdateWiFiButtonSprite()
        {
            // Polled each frame, so the icon follows network loss without an event.
            bool active = GameEntry.DroneMgr.NetworkAlive;
            m_WiFiButtonIcon.overrideSprite = active ? m_WiFiOnSprite : m_WiFiOffSprite;
        }

        #endregion

        #region 3.2 二维码定位/UWB定位切换
        /// <summary>
        /// Opens the panel showing the temporary choice; nothing is sent until confirm.
        /// </summary>
        private void OnLocationModeButtonClickEvent()
        {
            UpdateLocationModeButtonAndPanel(true, m_TempModeInLocationPanel);
        }

        /// <summary>
        /// Changes only the temporary choice; CurrentLocationMode is untouched until confirm.
        /// </summary>
        private void OnUWBLocationButtonClickEvent()
        {
            m_TempModeInLocationPanel = LocationMode.UWB;
            UpdateLocationModeButtonAndPanel(true, m_TempModeInLocationPanel);
        }

        private void OnQRLocationButtonClickEvent()
        {
            m_TempModeInLocationPanel = LocationMode.QR;
            UpdateLocationModeButtonAndPanel(true, m_TempModeInLocationPanel);
        }

        /// <summary>
        /// Drops the temporary choice back to the committed mode and closes the panel.
        /// </summary>
        private void OnCancelLocationModePanelButtonClickEvent()
        {
            m_TempModeInLocationPanel = CurrentLocationMode;
            UpdateLocationModeButtonAndPanel(false, CurrentLocationMode);
        }

        /// <summary>
        /// Commits the temporary mode: persists it, reloads the dance list for it and tells every
        /// connected plane to switch QR on or off.
        /// </summary>
        private void OnConfirmLocationModePanelButtonClickEvent()
        {
            #region 1 更新定位方式
            // Confirming an unchanged mode only closes the panel, so no setting write or plane
            // command is sent.
            if (m_TempModeInLocationPanel == CurrentLocationMode)
            {
                UpdateLocationModeButtonAndPanel(false, CurrentLocationMode);
                return;
            }
            // Stored as the enum's byte value under the LocationMode setting key and saved at
            // once.
            GameEntry.Setting.SetInt("LocationMode", (byte)m_TempModeInLocationPanel);
            GameEntry.Setting.Save();
            // Procedure and form are updated together, so the next open reads the new mode.
            m_ProcedureMain.LocationMode = CurrentLocationMode = m_TempModeInLocationPanel;
            UpdateLocationModeButtonAndPanel(false, CurrentLocationMode);
            #endregion

            #region 2 向飞机发送开/关二维码定位

            // Reloaded before the planes are told, so the dance-to-mode check uses the list for
            // the new mode.
            GameEntry.ExternalData.LoadDanceStepInfos(m_ProcedureMain.StoreMode, CurrentLocationMode);

            bool switchQROn = (CurrentLocationMode == LocationMode.QR);
            // Sends to every connected plane with a NetDevice, not just the sorted list.
            foreach (var item in DroneManager.UdpPlaneDict)
            {
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane != null && linkedPlane.NetDevice != null)
                {
                    mavlink_plane_command_t switches = CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(switchQROn, linkedPlane.PlaneID);
                    linkedPlane.TCP_SendML(switches, true);
                }
            }

            // Keeps the developer test button in step with what the planes were just sent.
            m_TestQRSwitchOn = switchQROn; // 改变二维码测试功能指令的按钮颜色!
            #endregion
        }

        /// <summary>
        /// The panel and the station button follow the locationMode argument, which can be the
        /// temporary choice, while the icon always shows the committed CurrentLocationMode.
        /// </summary>
        private void UpdateLocationModeButtonAndPanel(bool active, LocationMode locationMode)
        {
            m_LocationModePanel.gameObject.SetActive(active);

            // 当定位方式为二维码定位时：屏蔽基站标定按钮
            m_StationButton.gameObject.SetActive(locationMode == LocationMode.UWB);

            // 更新定位模式按钮的图标
            m_LocationModeIcon.overrideSprite = CurrentLocationMode switch
            {
                LocationMode.UWB => m_UWBModeSprite,
                LocationMode.QR => m_QRModeSprite,
                _ => m_QRModeSprite,
            };

            // 更新定位模式面板中定位方式按钮的状态
            Color toggleOnTextColor = new Color(1f, 1f, 1f, 1f);
            // The chosen mode's button gets this cyan text color and the on sprite; the other
            // button gets white text and the off sprite.
            Color toggleOffTextColor = new Color(0.5137f, 0.9882f, 0.9608f, 1f);
            // Modes other than UWB and QR leave the two buttons unchanged.
            switch (locationMode)
            {
                case LocationMode.UWB:
                    m_UWBLocationButtonText.color = toggleOffTextColor;
                    m_UWBLocationButton.image.overrideSprite = m_LocationToggleOn;

                    m_QRLocationButtonText.color = toggleOnTextColor;
                    m_QRLocationButton.image.overrideSprite = m_LocationToggleOff;
                    break;
                case LocationMode.QR:
                    m_UWBLocationButtonText.color = toggleOnTextColor;
                    m_UWBLocationButton.image.overrideSprite = m_LocationToggleOff;

                    m_QRLocationButtonText.color = toggleOffTextColor;
                    m_QRLocationButton.image.overrideSprite = m_LocationToggleOn;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 3.3 舞步库、调试、上传等按钮

        /// <summary>
        /// 打开舞步库
        /// </summary>
        private void OnStoreButtonClickEvent()
        {
            // Opens the dance store with the procedure; a dance picked there is taken up by
            // RefreshDanceInfoText.
            GameEntry.UI.OpenUIForm(UIFormId.Store, m_ProcedureMain);
        }

        /// <summary>
        /// 打开可视化调试界面
        /// </summary>
        private void OnAdjustButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.Adjust, m_ProcedureMain);
        }

        private void OnUploadButtonClickEvent()
        {
            // Start and retry of the upload run through the same checks.
            UploadDanceStepInfo();
        }

        private void OnReUploadButtonClickEvent()
        {
            OnUploadButtonClickEvent();
        }

        private void OnReTakeOffCheckButtonClickEvent()
        {
            OnTakeOffCheckButtonClickEvent();
        }

        /// <summary>
        /// Developer shortcut: Preparing restarts the loading sequence, UploadDance jumps to
        /// TakeOffCheck, and either check stage jumps to Allready. Allready and Loading are left as
        /// they are.
        /// </summary>
        private void OnSkipButtonClickEvent()
        {
            if (CurrentFormationProgress == FormationProgress.Preparing)
            {
                // Stops the old coroutine first, so two loading sequences never run at once.
                if (m_WaitSelfCheckTimeOutCoroutine != null)
                {
                    StopCoroutine(m_WaitSelfCheckTimeOutCoroutine);
                }
                m_WaitSelfCheckTimeOutCoroutine = StartCoroutine(WaitSelfCheckTimeOut());
            }
            else if (CurrentFormationProgress == FormationProgress.UploadDance)
            {
                UpdateFormationFormByFormationProgress(FormationProgress.TakeOffCheck);
            }
            else if (CurrentFormationProgress == FormationProgress.TakeOffCheck || CurrentFormationProgress == FormationProgress.AbortTakeOffCheck)
            {
                UpdateFormationFormByFormationProgress(FormationProgress.Allready);
            }
        }

        /// <summary>
        /// Take-off path when nothing is flying: checks, firmware upgrade gate, battery and ready
        /// warnings, then time sync. While flying, the same button starts the land confirmation.
        /// </summary>
        private void OnTakeOffButtonClickEvent()
        {
            #region 1 数据检查
            // An empty plane list shows an error tip that hides after 2.5 s.
            if (m_SortedLinkedPlanes == null || m_SortedLinkedPlanes.Length == 0)
            {
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }
            #endregion

            #region 2 固件版本检查、舞步检查、定位方式检查
            // Checks run only before take-off; landing is never blocked by them.
            if (!PilotInFlight && !CheckAllDevicesInNormalStatusWhenTakeOff())
            {
                Debug.LogError("起飞前，检查飞控固件版本是否一致、舞步是否相同、舞步和定位方式不匹配");
                return;
            }

            #endregion

            #region 3 升级飞机固件/
            if (!PilotInFlight)
            {
                // Returns true when it has started a firmware upgrade; take-off stops here and the
                // user must press again.
                if (DroneManager.ForceDownloadAndUpgradePilotFirmware(m_SortedLinkedPlanes)) // 进入编队界面后下载
                {
                    return;
                }

                // Low battery or not ready does not block take-off; the user can confirm and
                // continue to time sync.
                if (!m_AllDeviceBatteryNormal || !m_AllDeviceInReadyStatusBeforeTakeOff) // 起飞前可能出现的状况
                {
                    // Joins the flagged plane IDs with "、", leaving no separator after the last
                    // one. Example: IDs {3, 7, 9} give "3、7、9".
                    StringBuilder sb = new StringBuilder();
                    int count = m_LowBatteryOrUnReadyStatusPlaneIdHashSet.Count;
                    int index = 0;
                    foreach (var planeID in m_LowBatteryOrUnReadyStatusPlaneIdHashSet)
                    {
                        if (index >= count - 1)
                        {
                            sb.Append($"{planeID}");
                        }
                        else
                        {
                            sb.Append($"{planeID}、");
                        }
                        index++;
                    }
                    UIExtension.OpenDialog(GameEntry.UI,
                        content: new DialogParams()
                        {
                            Mode = 2,
                            Title = GameEntry.Localization.GetString("20015"),
                            Message = string.Format(GameEntry.Localization.GetString("60096"), sb),
                            ConfirmText = GameEntry.Localization.GetString("90002"),
                            CancelText = GameEntry.Localization.GetString("90001"),
                            OnClickConfirm = delegate (object userData)
                            {
                                // Confirming the warning starts time sync exactly like the
                                // no-warning path.
                                OpenTimeSyncDialogWhenStartTimeSync();
                            },
                        });
                    return;
                }
                OpenTimeSyncDialogWhenStartTimeSync();
            }
            else
            {
                // false selects the landing branch, which asks for confirmation before repeating
                // the land command.
                TcpGroupCastAllDronesTakeOffOrLandCommand(false);
            }
            #endregion
        }

        /// <summary>
        /// One-shot timer: 3 s after open it fires LoadingProgressEventArgs once, then the default
        /// value disables it.
        /// </summary>
        private void CloseLoadingFormWhenTimeout()
        {
            if (m_CloseLoadingFormDateTime == default(DateTime))
            {
                return;
            }
            TimeSpan timeSpan = DateTime.Now - m_CloseLoadingFormDateTime;
            // Strictly more than 3 seconds since open.
            if (timeSpan.TotalSeconds > 3)
            {
                m_CloseLoadingFormDateTime = default(DateTime);
                LoadingProgressEventArgs loadingProgressEventArgs = LoadingProgressEventArgs.Create(true);
                GameEntry.Event.Fire(this, loadingProgressEventArgs);
            }
        }
        #endregion

        #region 3.4 上传舞步
        /// <summary>
        /// 点击上传舞步前不能切换定位方式
        /// </summary>
        private void UploadDanceStepInfo()
        {
            #region 检查飞机列表、预舞步编号、是否在飞行
            // Same empty-list guard as take-off; uploads need at least one connected plane.
            if (m_SortedLinkedPlanes == null || m_SortedLinkedPlanes.Length == 0)
            {
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }
            // Uploading during flight is refused with a tip.
            if (PilotInFlight)
            {
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("60042");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }

            // Number of connected planes, compared with the drone count the selected dance needs.
            int drones = m_SortedLinkedPlanes.Length;

            #endregion

            #region 是否选择舞步确认处理
            // No dance selected: the store opens instead of starting an upload.
            if (string.IsNullOrEmpty(m_StoreDanceStepInfo.fileId))
            {
                GameEntry.UI.OpenUIForm(UIFormId.Store, m_ProcedureMain);
            }
            else if (m_StoreDanceStepInfo.dronenum > drones)
            {
                m_FormationSmallDialog.RefreshSmallDialog(
                    info: new FormationSmallDialog.FormationSmallDialogInfo()
                    {
                        Title = GameEntry.Localization.GetString("60003"),
                        Message = string.Format(GameEntry.Localization.GetString("60046"), m_StoreDanceStepInfo.dronenum, m_StoreDanceStepInfo.dronenum),
                        OnClickCancel = null,
                        OnClickConfirm = delegate ()
                        {
                            // Broadcast first, then the progress dialog; the broadcast also resets
                            // the stage to UploadDance.
                            SendDanceInfoToLinkedPlanes();
                            OpenFormationUploadDialogWhenStartUpload();
                        }
                    });
            }
            else
            {
                SendDanceInfoToLinkedPlanes();
                OpenFormationUploadDialogWhenStartUpload();
            }

            #endregion
        }

        /// <summary>
        /// 重置广播舞步信息和上传舞步文件的数据
        /// </summary>
        private void ResetBroadOrUploadDatas()
        {
            // Returns the upload machine to idle and empties every tracking dictionary; called on
            // open, on close and at the start of each broadcast.
            m_DanceStatus = DanceStatus.None;
            m_StartUploadDateTime = default(DateTime);
            m_LinkedPlaneUploadList.Clear();
            m_DanceStepIdList.Clear();
            m_BroadPlaneIDDict.Clear();
            m_UploadPlaneIDDict.Clear();
            m_BroadSuccessDict.Clear();
            m_BroadFailureDict.Clear();
            m_UploadFailureDict.Clear();
            m_UploadSuccessDict.Clear();
            m_ExistFilePlaneIDDict.Clear();
            // Drops the token sources from the list; the cancel, timeout and completion paths call
            // Cancel on them before removing them.
            m_CancelTokenSourceList.Clear();
        }

        /// <summary>
        /// 开始上传舞步时打开上传舞步对话框（需要防止编队界面还处于加载状态时更新完按钮就隐藏）
        /// </summary>
        private void OpenFormationUploadDialogWhenStartUpload()
        {
            // Shows the uploading dialog with the dance name and the drone count the dance needs.
            string danceName = GameEntry.ExternalData.GetDanceStepName(m_StoreDanceStepInfo);
            int configuredDroneCount = m_StoreDanceStepInfo.dronenum;
            // Only the cancel button is active during the upload; its handler stops the state
            // machine, cancels the transfers and asks the planes to erase the partial dance.
            m_FormationLargeDialog.RefreshLargeDialog(
                info: new FormationLargeDialog.FormationLargeDialogInfo()
                {
                    Status = (byte)FormationLargeDialog.UploadStatus.Uploading,
                    Title = GameEntry.Localization.GetString("60052"),
                    Message = string.Format(GameEntry.Localization.GetString("60053"), danceName, configuredDroneCount),
                    LoadProgressActive = true,
                    LoadProgressAnimatorEnabled = true,
                    LoadProgressImageColor = Color.black,
                    CancelButtonActive = true,
                    RetryButtonActive = false,
                    ConfirmButtonActive = false,
                    CancelButtonText = GameEntry.Localization.GetString("90001"),
                    RetryButtonText = null,
                    ConfirmButtonText = null,
                    CancelButtonAnchoredPosition = new Vector2(0f, -195),
                    RetryButtonAnchoredPosition = new Vector2(-125, -195),
                    ConfirmButtonAnchoredPosition = new Vector2(125f, -195),
                    OnClickCancel = delegate ()
                    {
                        // Setting None first makes late ACKs and the per-frame completion check
                        // stop at once.
                        m_DanceStatus = DanceStatus.None;
                        m_StartUploadDateTime = default(DateTime);
                        // 取消上传舞步
                        for (int j = m_CancelTokenSourceList.Count - 1; j >= 0; j--)
                        {
                            // Walks backwards so removing while iterating keeps the indices valid.
                            m_CancelTokenSourceList[j].Cancel();
                            m_CancelTokenSourceList.RemoveAt(j);
                        }
                        for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
                        {
                            // Clears the failure marks from a previous attempt, since this one was
                            // cancelled.
                            m_FormationItems[i].UploadDanceFailure = false;
                        }
                        // 取消上传舞步后发送清除舞步命令
                        for (int i = m_LinkedPlaneUploadList.Count - 1; i >= 0; i--)
                        {
                            // Sends erase only to planes in the upload snapshot that are still
                            // connected with a TCP client.
                            LinkedPlane plane = m_LinkedPlaneUploadList[i];
                            if (plane != null && plane.ConncetState != ConncetState.NotConncet && plane.TcpClient != null)
                            {
                                mavlink_formation_cmd_t erase_Dance = CommunicationMgr.MavLink.GetFormationCmd_ERASE_DANCE(plane.PlaneID, plane.PlaneID);
                                plane.TCP_SendML(erase_Dance, true);
                            }
                        }
                    },
                    OnClickRetry = null,
                    OnClickConfirm = null,
                    UploadDelayDateTime = DateTime.Now.AddSeconds(6),
                    LocationMode = CurrentLocationMode,
                    CheckResultGroupActive = false,
                    CheckResultArray = null
                });
        }

        /// <summary>
        /// 上传舞步结束时打开上传舞步对话框
        /// </summary>
        private void OpenFormationUploadDialogWhenUploadComplete(int successCount, int failureCount)
        {
            // Result dialog after completion or timeout: success means no failures; retry restarts
            // the upload and confirm moves on to TakeOffCheck.
            bool success = failureCount == 0;
            string danceName = GameEntry.ExternalData.GetDanceStepName(m_StoreDanceStepInfo);
            int configuredDroneCount = m_StoreDanceStepInfo.dronenum;
            m_FormationLargeDialog.RefreshLargeDialog(
                info: new FormationLargeDialog.FormationLargeDialogInfo()
                {
                    Status = success ? (byte)FormationLargeDialog.UploadStatus.Success : (byte)FormationLargeDialog.UploadStatus.Failure,
                    Title = success ? GameEntry.Localization.GetString("60103") : GameEntry.Localization.GetString("60104"),
                    Message = string.Format(GameEntry.Localization.GetString("60055"), danceName, configuredDroneCount, successCount, failureCount),
                    LoadProgressActive = true,
                    LoadProgressAnimatorEnabled = false,
                    LoadProgressImageColor = Color.white,
                    CancelButtonActive = false,
                    RetryButtonActive = true,
                    ConfirmButtonActive = true,
                    CancelButtonText = null,
                    RetryButtonText = GameEntry.Localization.GetString("12329"),
                    ConfirmButtonText = GameEntry.Localization.GetString("90002"),
                    CancelButtonAnchoredPosition = new Vector2(0f, -195),
                    RetryButtonAnchoredPosition = new Vector2(-125, -195),
                    ConfirmButtonAnchoredPosition = new Vector2(125f, -195),
                    OnClickCancel = null,
                    OnClickRetry = OnUploadButtonClickEvent,
                    OnClickConfirm = delegate ()
                    {
                        // Confirm moves to TakeOffCheck even when some planes failed.
                        UpdateFormationFormByFormationProgress(FormationProgress.TakeOffCheck);
                    },
                    UploadDelayDateTime = DateTime.Now.AddSeconds(6),
                    LocationMode = CurrentLocationMode,
                    CheckResultGroupActive = false,
                    CheckResultArray = null
                });
        }

        #region 发送舞步的状态+检查舞步

        /// <summary>
        /// 向飞机广播舞步信息：相同的舞步信息将于广播给所有的飞机
        /// </summary>
        private void SendDanceInfoToLinkedPlanes()
        {
            // Starts a new upload: sets the stage to UploadDance, clears the previous tracking,
            // validates the header file and the ID list, then sends one header message per dance
            // ID.
            UpdateFormationFormByFormationProgress(FormationProgress.UploadDance);
            ResetBroadOrUploadDatas();

            // 1. 检查舞步文件信息是否存在
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                // Clears failure marks from a previous attempt before the new results arrive.
                m_FormationItems[i].UploadDanceFailure = false;
            }
            string danceStepFolderPath = m_ProcedureMain.DanceStepFolderPath;
            // The header file must exist in the dance folder. Its lines from index 3 onward are
            // read as MD5 strings, one per dance ID in list order.
            string danceStepHeaderFilePath = danceStepFolderPath + "/dancestep_header.dac";
            if (!File.Exists(danceStepHeaderFilePath))
            {
                Debug.LogError($"当前路径下找不到名为dancestep_header.dac的文件,路径:{danceStepFolderPath}");
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("60008");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }
            string[] lines = File.ReadAllLines(danceStepHeaderFilePath);
            // Three or fewer lines means no MD5 entries, so the upload stops with a tip.
            if (lines == null || lines.Length <= 3)
            {
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("60049");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }
            // 2. 获取舞步文件编号列表
            m_DanceStepIdList = GameEntry.ExternalData.GetDanceStepIds(danceStepFolderPath);
            // No dance IDs means nothing to send; the status stays None, so no timeout fires
            // later.
            if (m_DanceStepIdList.Count == 0)
            {
                Debug.LogError($"当前路径下无法获取舞步文件编号,路径:{danceStepFolderPath}");
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("60008");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }

            // One header message built from the file; its per-plane fields are overwritten in the
            // loop before each send.
            mavlink_file_heads_t msgInterface = Modules.Communication.MavlinkCUtil.GenerateHeadInfo(lines);

            // Snapshot of the sorted planes; later connects do not join this upload, and planes
            // that drop are tracked by RefreshSortedLinkedPlaneList.
            m_LinkedPlaneUploadList = new List<LinkedPlane>(m_SortedLinkedPlanes);
            // Expected plane count, the smaller of connected planes and the dance's drone count.
            // Example: 10 connected, a dance for 8, gives 8.
            int droneNumber = m_LinkedPlaneUploadList.Count > m_StoreDanceStepInfo.dronenum ? m_StoreDanceStepInfo.dronenum : m_LinkedPlaneUploadList.Count;
            Debug.Log($"向{droneNumber}架飞机上传舞步信息!");
            // From this point ACKs are counted and the timeout clock in CheckSortedLinkedPlaneList
            // runs.
            m_DanceStatus = DanceStatus.BroadDanceInfo;
            m_StartUploadDateTime = DateTime.Now;

            for (int i = 0; i < m_DanceStepIdList.Count; i++)
            {
                uint planeId = m_DanceStepIdList[i];
                // Matches a dance ID to a plane with that PlaneID whose connection state is
                // Success.
                int index = m_LinkedPlaneUploadList.Count == 0 ? -1 : m_LinkedPlaneUploadList.FindIndex(plane => plane != null && plane.ConncetState == ConncetState.Success && plane.PlaneID == planeId);
                // No plane for this ID: it is counted as answered, failed and upload-handled at
                // once, so the totals can reach the ID count without waiting for it.
                if (index == -1) // 预舞步编号对应的飞机实体不存在
                {
                    m_BroadPlaneIDDict.TryAdd(planeId, planeId);
                    m_BroadFailureDict.TryAdd(planeId, planeId);// 保证存在的舞步飞机能返回验证            
                    m_UploadPlaneIDDict.TryAdd(planeId, planeId);// 保证存在的舞步飞机能上传
                    Debug.Log($"上传舞步信息失败的飞机PlaneID:{planeId}");
                    continue;
                }
                LinkedPlane linkedPlane = m_LinkedPlaneUploadList[index];

                // Per-plane file name built from the dance ID.
                string danceFileName = $"dancestep{planeId}.dac";
                string danceFilePath = danceStepFolderPath + "/" + danceFileName;
                if (!File.Exists(danceFilePath))
                {
                    m_BroadPlaneIDDict.TryAdd(planeId, planeId);
                    m_BroadFailureDict.TryAdd(planeId, planeId);// 保证存在的舞步飞机能返回验证            
                    m_UploadPlaneIDDict.TryAdd(planeId, planeId);// 保证存在的舞步飞机能上传
                    Debug.LogError($"文件不存在,向飞机上传舞步信息失败,PlaneID:{planeId},SN:{linkedPlane.SN},FilePath:{danceFilePath}");
                    continue;
                }
                msgInterface.plane_id = (ushort)planeId;
                // The file name sent is "dancestep0.dac" joined with the dance fileId by "|", the
                // same for every plane, encoded as ASCII.
                string danceFileNameAndYearMonth = "dancestep0.dac" + "|" + m_StoreDanceStepInfo.fileId;
                msgInterface.file_name = Encoding.ASCII.GetBytes(danceFileNameAndYearMonth);
                // Size of this plane's own file, so the plane can check the transfer.
                uint fileSize = (uint)(new FileInfo(danceFilePath).Length);
                msgInterface.file_size = fileSize;
                string md5 = lines[3 + i];
                msgInterface.md5 = Modules.Communication.MavlinkCUtil.ToMD5Bytes(md5);
                Debug.Log($"向飞机上传舞步信息,PlaneID:{planeId},SN:{linkedPlane.SN},FileName:{danceFileName},FileSize={fileSize},MD5={md5}!");
                // Sent per plane over TCP; the plane answers with a file-response ACK handled by
                // ListenBroadFileInfoResponse.
                linkedPlane.TCP_SendML(msgInterface, false);
            }
        }

        /// <summary>
        /// 上传舞步文件：上传失败的文件将会取消，全部上传舞步文件成功或者上传超时后，关闭遮罩，更新按钮状态。
        /// </summary>
        private void UploadDanceFileToLinkedPlanes()
        {
            // Runs once, when every dance ID has answered the header. It pushes files only to
            // connected planes that accepted the header and lack the file, and keeps a cancel
            // token for each transfer.
            int droneNumber = m_LinkedPlaneUploadList.Count > m_StoreDanceStepInfo.dronenum ? m_StoreDanceStepInfo.dronenum : m_LinkedPlaneUploadList.Count;
            Debug.Log($"向{droneNumber}架飞机上传舞步文件!");
            string danceStepFolderPath = m_ProcedureMain.DanceStepFolderPath;
            for (int i = 0; i < m_DanceStepIdList.Count; i++)
            {
                uint planeId = m_DanceStepIdList[i];
                // Same lookup as the broadcast: the plane must still be connected with state
                // Success.
                int index = m_LinkedPlaneUploadList.Count == 0 ? -1 : m_LinkedPlaneUploadList.FindIndex(plane => plane != null && plane.ConncetState == ConncetState.Success && plane.PlaneID == planeId);
                if (index == -1)
                {
                    Debug.Log($"上传舞步文件失败的飞机PlaneID:{planeId}");
                    continue;
                }
                LinkedPlane linkedPlane = m_LinkedPlaneUploadList[index];
                // Planes whose header failed get no file.
                if (IsBroadFailurePlaneID(planeId))
                {
                    continue;
                }
                // Planes that already hold the file are skipped; they were counted as
                // upload-handled when their header ACK arrived.
                if (ExistDanceStepFile(planeId))
                {
                    continue;
                }

                string danceFileName = $"dancestep{planeId}.dac";
                string danceFilePath = danceStepFolderPath + "/" + danceFileName;
                // Missing local file counts as both handled and failed for this plane.
                if (!File.Exists(danceFilePath))
                {
                    m_UploadPlaneIDDict.TryAdd(planeId, planeId);
                    m_UploadFailureDict.TryAdd(planeId, planeId);
                    Debug.LogError($"文件不存在,向飞机上传舞步文件失败,PlaneID:{planeId},SN:{linkedPlane.SN},FilePath:{danceFilePath}");
                    continue;
                }

                IPAddress drone = linkedPlane.IPAddress;
                Debug.Log($"向飞机上传舞步文件,PlaneID:{planeId},SN:{linkedPlane.SN},FileName:{danceFileName}!");
                CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
                // Starts the transfer to the plane's IP with a fresh token source, passing port
                // 8866 and the values 3 and 1000. The token lets cancel, timeout and completion
                // stop it.
                FileUtility.UploadingFile(cancelTokenSource, danceFilePath, drone, 8866, 3, 1000);
                // Kept so the cancel, timeout and completion paths can cancel every running
                // transfer.
                m_CancelTokenSourceList.Add(cancelTokenSource);
            }
        }

        #endregion

        #region 监听上传舞步信息后返回的ACK消息&监听上传舞步文件后返回的ACK消息
        /// <summary>
        /// 监听上传舞步信息后返回的ACK消息&监听上传舞步文件后返回的ACK消息
        /// </summary>
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFileResponse = null;
        /// <summary>
        /// Routes each file ACK by the current phase; ACKs arriving while the status is None are
        /// dropped.
        /// </summary>
        private void OnFileResponse(mavlink_file_response_info_t info, EndPoint endPoint)
        {
            if (m_DanceStatus == DanceStatus.None)
            {
                return;
            }
            if (m_DanceStatus == DanceStatus.BroadDanceInfo)
            {
                ListenBroadFileInfoResponse(info, endPoint);
            }
            else if (m_DanceStatus == DanceStatus.UploadDanceFile)
            {
                ListenUploadFileResponse(info, endPoint);
            }
        }

        /// <summary>
        /// 监听飞机返回的验证广播舞步的信息
        /// </summary>       
        private void ListenBroadFileInfoResponse(mavlink_file_response_info_t info, EndPoint endPoint)
        {
            // Any answer counts the plane as answered, whatever the result, so the phase can
            // advance once every ID has replied.
            uint planeId = info.plane_id;
            m_BroadPlaneIDDict.TryAdd(planeId, planeId);

            // Unknown target_info values count only as answered, neither success nor failure.
            switch (info.target_info)
            {
                case (byte)UploadBroadTargetInfo.ReceivedInfoSuccessTargetInfo:
                    Debug.Log($"舞步文件头部信息验证成功,PlaneID:{planeId},EndPoint:{endPoint}!");
                    m_BroadSuccessDict.TryAdd(planeId, planeId);
                    break;
                // File already present: counts as header success and also as upload-handled, so
                // this plane needs no transfer.
                case (byte)UploadBroadTargetInfo.DanceStepFileExistTargetInfo:
                    Debug.Log($"舞步文件已存在,PlaneID:{planeId},EndPoint:{endPoint}!");
                    m_BroadSuccessDict.TryAdd(planeId, planeId);
                    m_ExistFilePlaneIDDict.TryAdd(planeId, planeId);
                    m_UploadPlaneIDDict.TryAdd(planeId, planeId);
                    break;
                // Both failure kinds put the plane in the header-failure set, which makes the file
                // push skip it.
                case (byte)UploadBroadTargetInfo.ConnectTcpFailureTargetInfo:
                    Debug.Log($"发送舞步信息时,飞机建立Tcp失败,PlaneID:{planeId},EndPoint:{endPoint}!");
                    m_BroadFailureDict.TryAdd(planeId, planeId);
                    break;
                case (byte)UploadBroadTargetInfo.CloseDanceStepFileTargetInfo:
                    Debug.Log($"飞机需要关闭舞步文件,PlaneID:{planeId},EndPoint:{endPoint}!");
                    m_BroadFailureDict.TryAdd(planeId, planeId);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 监听飞机返回的验证上传舞步文件的信息
        /// </summary>
        private void ListenUploadFileResponse(mavlink_file_response_info_t info, EndPoint endPoint)
        {
            // Any file ACK marks the plane handled; the result decides success or failure.
            uint planeId = info.plane_id;
            m_UploadPlaneIDDict.TryAdd(planeId, planeId);

            // Unknown target_info values count only as handled, neither success nor failure.
            switch (info.target_info)
            {
                case (byte)UploadFileTargetInfo.TransferFileErrorTargetInfo:
                    m_UploadFailureDict.TryAdd(planeId, planeId);
                    Debug.Log($"飞机的舞步文件传输错误,PlaneID:{planeId},EndPoint:{endPoint}!");
                    break;
                case (byte)UploadFileTargetInfo.SizeInconsistentTargetInfo:
                    m_UploadFailureDict.TryAdd(planeId, planeId);
                    Debug.Log($"飞机传输舞步文件大小不一致,PlaneID:{planeId},EndPoint:{endPoint}!");
                    break;
                case (byte)UploadFileTargetInfo.MD5InconsistentTargetInfo:
                    m_UploadFailureDict.TryAdd(planeId, planeId);
                    Debug.Log($"飞机传输舞步文件md5不一致,PlaneID:{planeId},EndPoint:{endPoint}!");
                    break;
                case (byte)UploadFileTargetInfo.TransferFileSuccessTargetInfo:
                    m_UploadSuccessDict.TryAdd(planeId, planeId);
                    Debug.Log($"飞机传输舞步文件成功,PlaneID:{planeId},EndPoint:{endPoint}!");
                    break;
                case (byte)UploadFileTargetInfo.ConnectTcpFailureTargetInfo:
                    m_UploadFailureDict.TryAdd(planeId, planeId);
                    Debug.Log($"上传舞步文件时,飞机建立Tcp失败,PlaneID:{planeId},EndPoint:{endPoint}!");
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 检查验证ACK和上传进度关闭遮罩
        /// <summary>
        /// Each frame, planes in the upload snapshot that lost their TCP client or show NotConncet
        /// are counted as answered in the current phase, and as failed unless they already
        /// succeeded. TryAdd keeps repeated frames from double counting.
        /// </summary>
        private void RefreshSortedLinkedPlaneList()
        {
            // 上传过程中断开连接的飞机记为失败
            for (int i = m_LinkedPlaneUploadList.Count - 1; i >= 0; i--)
            {
                // Walks the snapshot backwards; no entries are removed, the loop only records
                // state.
                LinkedPlane plane = m_LinkedPlaneUploadList[i];
                uint planeId = plane.PlaneID;
                if (plane.TcpClient == null || plane.ConncetState == ConncetState.NotConncet)
                {
                    if (m_DanceStatus == DanceStatus.BroadDanceInfo)
                    {
                        m_BroadPlaneIDDict.TryAdd(planeId, planeId);
                        if (!m_BroadSuccessDict.ContainsKey(planeId))
                        {
                            m_BroadFailureDict.TryAdd(planeId, planeId);
                        }
                    }
                    if (m_DanceStatus == DanceStatus.UploadDanceFile)
                    {
                        m_UploadPlaneIDDict.TryAdd(planeId, planeId);
                        if (!m_UploadSuccessDict.ContainsKey(planeId))
                        {
                            m_UploadFailureDict.TryAdd(planeId, planeId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upload state machine, run each frame. The timeout ends any phase; the broadcast phase
        /// moves on when every dance ID has answered; the file phase finishes when every ID is
        /// handled, then the failures are marked and the result dialog opens.
        /// </summary>
        private void CheckSortedLinkedPlaneList()
        {
            // Same expected count as the broadcast; zero planes or no active upload means nothing
            // to do.
            int droneNumber = m_LinkedPlaneUploadList.Count > m_StoreDanceStepInfo.dronenum ? m_StoreDanceStepInfo.dronenum : m_LinkedPlaneUploadList.Count;
            if (droneNumber <= 0 || m_DanceStatus == DanceStatus.None)
            {
                return;
            }

            // Timeout counted from the broadcast start across both phases. Example: with 20 s, an
            // upload started at T reports at T+20 s whatever has arrived.
            if ((DateTime.Now - m_StartUploadDateTime).TotalSeconds >= m_UploadTimeout)
            {
                m_DanceStatus = DanceStatus.None;
                m_StartUploadDateTime = default(DateTime);
                // Cancels the transfers still running before showing the result.
                for (int i = m_CancelTokenSourceList.Count - 1; i >= 0; i--)
                {
                    m_CancelTokenSourceList[i].Cancel();
                    m_CancelTokenSourceList.RemoveAt(i);
                }
                // Planes that already held the file count as successes. Example: 8 expected, 5
                // uploaded and 2 already present give 7 successes and 1 failure.
                int successCount = m_UploadSuccessDict.Count + m_ExistFilePlaneIDDict.Count;
                int failureCount = droneNumber - successCount;

                Debug.Log($"当上传舞步超时后，打开上传舞步结束的对话框！droneNumber:{droneNumber},successCount:{successCount},failureCount:{failureCount}");
                OpenFormationUploadDialogWhenUploadComplete(successCount, failureCount);
                return;
            }

            if (m_DanceStatus == DanceStatus.BroadDanceInfo)
            {
                // Every dance ID already holds the file: the phase moves on without pushing any
                // files, and because those planes are also upload-handled, the next frame
                // completes.
                if (m_ExistFilePlaneIDDict.Count == m_DanceStepIdList.Count)
                {
                    m_DanceStatus = DanceStatus.UploadDanceFile;
                    return;
                }
                // All IDs answered the header, including forced answers for missing or dropped
                // planes, so the file push starts once.
                if (m_BroadPlaneIDDict.Count == m_DanceStepIdList.Count)
                {
                    m_DanceStatus = DanceStatus.UploadDanceFile;
                    UploadDanceFileToLinkedPlanes();
                }
            }
            else if (m_DanceStatus == DanceStatus.UploadDanceFile)
            {
                int successCount = m_UploadSuccessDict.Count + m_ExistFilePlaneIDDict.Count;
                int failureCount = droneNumber - successCount;
                // Completion needs every dance ID in the handled set: successes, failures,
                // already-present files and dropped planes.
                if (m_UploadPlaneIDDict.Count == m_DanceStepIdList.Count)
                {
                    m_DanceStatus = DanceStatus.None;
                    m_StartUploadDateTime = default(DateTime);
                    // 取消上传舞步
                    for (int i = m_CancelTokenSourceList.Count - 1; i >= 0; i--)
                    {
                        // Cancels any transfer still running once the results are in.
                        m_CancelTokenSourceList[i].Cancel();
                        m_CancelTokenSourceList.RemoveAt(i);
                    }

                    // Marks the list items of the failed planes, taken from both the
                    // header-failure and upload-failure sets, for the user to see.
                    if (failureCount >= 1)
                    {
                        List<uint> failurePlaneIDList = new List<uint>();
                        failurePlaneIDList.AddRange(m_BroadFailureDict.Values.ToArray());
                        failurePlaneIDList.AddRange(m_UploadFailureDict.Values.ToArray());

                        List<FormationItem> failureFormationItems = GetFormationItemByPlaneID(failurePlaneIDList);
                        foreach (var failureFormationItem in failureFormationItems)
                        {
                            failureFormationItem.UploadDanceFailure = true;
                        }
                    }

                    Debug.Log($"当上传舞步完成后，打开上传舞步结束的对话框！droneNumber:{droneNumber},successCount:{successCount},failureCount:{failureCount}");
                    OpenFormationUploadDialogWhenUploadComplete(successCount, failureCount);
                }
            }
        }

        #endregion

        /// <summary>
        /// 打开舞步对话框时针对验证失败的飞机列表：上传舞步对话框需要锁定飞机列表
        /// </summary>
        /// <returns></returns>
        private List<FormationItem> GetFormationItemByPlaneID(List<uint> failurePlaneIDList)
        {
            // Returns the items whose device plane ID is in the failure list; an ID in both
            // failure sets yields the same item twice, which only sets its flag twice.
            List<FormationItem> formationItems = new List<FormationItem>();
            // An empty item array or an empty failure list returns an empty list.
            if (m_FormationItems == null || m_FormationItems.Length == 0 || failurePlaneIDList.Count <= 0)
            {
                return formationItems;
            }

            for (int i = 0; i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i].NetDevice != null)
                {
                    NetDevice netDevice = m_FormationItems[i].NetDevice;
                    for (int j = 0; j < failurePlaneIDList.Count; j++)
                    {
                        if (netDevice.PlaneID == failurePlaneIDList[j])
                        {
                            formationItems.Add(m_FormationItems[i]);
                        }
                    }
                }
            }
            return formationItems;
        }

        /// <summary>
        /// Linear search in a snapshot of the header-failure set's values.
        /// </summary>
        private bool IsBroadFailurePlaneID(uint planeID)
        {
            uint[] broadFailurePlaneIDs = m_BroadFailureDict.Values.ToArray();
            for (int i = 0; i < m_BroadFailureDict.Count; i++)
            {
                if (broadFailurePlaneIDs[i] == planeID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search in a snapshot of the already-present set's values.
        /// </summary>
        private bool ExistDanceStepFile(uint planeID)
        {
            uint[] existDanceStepFilePlaneIDs = m_ExistFilePlaneIDDict.Values.ToArray();
            for (int i = 0; i < m_ExistFilePlaneIDDict.Count; i++)
            {
                if (existDanceStepFilePlaneIDs[i] == planeID)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region 3.5 基站标定
        /// <summary>
        /// 打开单站定位面板
        /// </summary>
        private void OnStationButtonClickEvent()
        {
            // Opens the station setup form with the procedure.
            GameEntry.UI.OpenUIForm(UIFormId.Station, m_ProcedureMain);
        }
        #endregion

        #region 3.6 起飞倒计时
        /// <summary>
        /// 全部进行自检
        /// </summary>
        private void OnTakeOffCheckButtonClickEvent()
        {
            #region 1 检查飞机数量、是否已加锁
            // Starts the pre-flight check: the plane list must be non-empty, UWB needs plane 0 and
            // a station check that fits the dance, and a dance must be selected. Then the
            // placement panel opens.
            if (m_SortedLinkedPlanes == null || m_SortedLinkedPlanes.Length == 0)
            {
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }

            #endregion

            #region 2 二维码场地是否可用、无0号飞机无法起飞检查
            if (CurrentLocationMode == LocationMode.UWB)
            {
                // UWB mode without the zero plane stops the check with a tip.
                LinkedPlane zeroLinkedPlane = DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
                if (zeroLinkedPlane == null)
                {
                    DateTime beginTime = DateTime.Now;
                    string tips = "无0号飞机无法起飞";
                    GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                    {
                        return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                    }, TipItem.TipsLevel.Error);
                    return;
                }

                (bool normal, int state, float diff) = GameEntry.StationModule.CheckStationPostion(m_ProcedureMain.DanceStepFolderPath);
                // The station range check result is stored as m_DanceRangeNormal whether or not it
                // passes.
                m_DanceRangeNormal = normal;
                // On failure, a tip chosen by state (with the absolute diff) is shown for states
                // other than 1, and the check stops.
                if (!normal)
                {
                    if (state != 1)
                    {
                        // Maps state -1, 2, 3 and 4 to their tip keys; any other value uses the -1
                        // tip.
                        GameEntry.ShowMessageMgr.ShowBlackTipFormat_L(state switch { -1 => "63024", 2 => "63030", 3 => "63032", 4 => "63033", _ => "63024" }, 2.5f, Mathf.Abs(diff));
                    }
                    return;
                }

                // On success with a state other than 1, a tip shows the state number but the check
                // goes on.
                if (state != 1)
                {
                    GameEntry.ShowMessageMgr.ShowBlackTip($"{GameEntry.Localization.GetString("63030")}{state}", 2.5f);
                }
            }
            #endregion

            #region 3 舞步选择确认处理
            // No dance selected stops the check; otherwise the placement panel opens for
            // confirmation.
            if (string.IsNullOrEmpty(m_StoreDanceStepInfo.fileId))
            {
                DateTime beginTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("60008");
                GameEntry.ShowMessageMgr.ShowTip(tips, () =>
                {
                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
                }, TipItem.TipsLevel.Error);
                return;
            }
            else
            {
                ShowOrHideTakeOffCheckPanel(true);
            }
            #endregion
        }

        private void OnCloseTakeOffCheckPanelButtonClickEvent()
        {
            ShowOrHideTakeOffCheckPanel(false);
        }

        /// <summary>
        /// Starts the number report, enters TakeOffCheck, shows the progress dialog and hides the
        /// placement panel. The result dialog follows when the report finishes.
        /// </summary>
        private void OnConfirmPlacementButtonClickEvent()
        {
            // 点击确定布局后，更新飞机列表排序并播报编号！
            StopLinkedPlanesReportNumber();
            // Any earlier report is stopped and its lights cancelled first, so only one report
            // runs.
            m_ReportNumberCoroutine = StartCoroutine(LinkedPlanesReportNumber());
            UpdateFormationFormByFormationProgress(FormationProgress.TakeOffCheck);
            m_FormationLargeDialog.RefreshLargeDialog(
                info: new FormationLargeDialog.FormationLargeDialogInfo()
                {
                    Status = 0,
                    Title = GameEntry.Localization.GetString("60004"),
                    Message = GameEntry.Localization.GetString("60062"),
                    LoadProgressActive = true,
                    LoadProgressAnimatorEnabled = true,
                    LoadProgressImageColor = Color.black,
                    CancelButtonActive = true,
                    RetryButtonActive = false,
                    ConfirmButtonActive = false,
                    CancelButtonText = GameEntry.Localization.GetString("60063"),
                    RetryButtonText = null,
                    ConfirmButtonText = null,
                    CancelButtonAnchoredPosition = new Vector2(0f, -195),
                    RetryButtonAnchoredPosition = new Vector2(-125, -195),
                    ConfirmButtonAnchoredPosition = new Vector2(125f, -195),
                    OnClickCancel = delegate ()
                    {
                        // Cancel stops the report and sets AbortTakeOffCheck, which keeps the
                        // result dialog from opening.
                        StopLinkedPlanesReportNumber();
                        UpdateFormationFormByFormationProgress(FormationProgress.AbortTakeOffCheck);
                    },
                    OnClickRetry = null,
                    OnClickConfirm = null,
                    UploadDelayDateTime = default(DateTime),
                    LocationMode = CurrentLocationMode,
                    CheckResultGroupActive = false,
                    CheckResultArray = null
                });
            ShowOrHideTakeOffCheckPanel(false);
        }

        private void ShowOrHideTakeOffCheckPanel(bool active)
        {
            // Panel contents are refreshed only when it opens, using the current dance folder,
            // store mode and dance.
            m_TakeOffCheckPanel.gameObject.SetActive(active);
            if (!active)
            {
                return;
            }
            m_PlacementPanel.RefreshPlacementPanel(m_ProcedureMain.DanceStepFolderPath, m_ProcedureMain.StoreMode, m_StoreDanceStepInfo, TextAlignment.Left);
        }

        #region 正在自检时不允许解锁

        #region 1 飞机播报编号

        /// <summary>
        /// 检查是否允许起飞的同时播报飞机编号
        /// </summary>
        private IEnumerator LinkedPlanesReportNumber()
        {
            // Cleared first, so the result dialog cannot open from an earlier run.
            m_ReportedNumber = false;

            if (m_SortedLinkedPlanes == null || m_SortedLinkedPlanes.Length == 0)
            {
                yield break;
            }

            // 依次点亮每架飞机的灯
            short lightOnSeconds = 1;
            // Each plane blinks for 1 s and then waits 0.2 s before the next. Example: 8 planes
            // take about 9.6 s.
            WaitForSeconds waitForBreathSeconds = new WaitForSeconds(lightOnSeconds);
            WaitForSeconds waitForLightOnSeconds = new WaitForSeconds(0.2f);
            // Reads m_SortedLinkedPlanes each step; ShowOrHideFormationItems rebuilds it every
            // frame, so each step uses the latest array.
            for (int i = 0; i < m_SortedLinkedPlanes.Length; i++)
            {
                LinkedPlane linkedPlane = m_SortedLinkedPlanes[i];
                ushort planeID = linkedPlane.PlaneID;
                mavlink_formation_cmd_t set_RGB = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(lightOnSeconds, FormationCmdMode.Program, 255, 128, 0, MAV_RGB_STATUS.FAST_BLINK, planeID, planeID, 0);
                // Lights the plane in sorted order, so the user can match each plane to its
                // position.
                linkedPlane.TCP_SendML(set_RGB, true); // 点亮灯板对应的灯带
                yield return waitForBreathSeconds;
                mavlink_formation_cmd_t cancel_RGB = CommunicationMgr.MavLink.GetFormationCmd_Cancel_RGB(planeID, planeID);
                // Turns the light off before the next plane is lit.
                linkedPlane.TCP_SendML(cancel_RGB, true);
                yield return waitForLightOnSeconds;
            }
            // Signals GetTakeOffCheckResult to open the result dialog on its next frame.
            m_ReportedNumber = true;
        }

        /// <summary>
        /// Stops the report and sends light-off to the sorted planes, but only if a report was
        /// running; the handle is cleared either way.
        /// </summary>
        private void StopLinkedPlanesReportNumber()
        {
            m_ReportedNumber = false;
            if (m_ReportNumberCoroutine != null)
            {
                StopCoroutine(m_ReportNumberCoroutine);

                // 取消编号播报
                for (int i = 0; m_SortedLinkedPlanes != null && i < m_SortedLinkedPlanes.Length; i++)
                {
                    // Light-off goes to every sorted plane, since the report may have stopped
                    // partway.
                    ushort planeID = m_SortedLinkedPlanes[i].PlaneID;
                    mavlink_formation_cmd_t cancel_RGB = CommunicationMgr.MavLink.GetFormationCmd_Cancel_RGB(planeID, planeID);
                    m_SortedLinkedPlanes[i].TCP_SendML(cancel_RGB, true);
                }
            }
            m_ReportNumberCoroutine = null;
        }
        #endregion

        #region 2 获取自检结果
        /// <summary>
        /// 自检界面刷新后，不允许解锁
        /// </summary>
        private void GetTakeOffCheckResult()
        {
            // Recomputed every frame before the stage test, so the take-off and tip checks see
            // fresh flags in every stage.
            GetAllDeviceFlowPositionAndRotationStatus();
            // Outside TakeOffCheck the report flag is cleared, so a finished report cannot open
            // the dialog later.
            if (CurrentFormationProgress != FormationProgress.TakeOffCheck)
            {
                m_ReportedNumber = false;
                return;
            }

            // Consumes the flag so the result dialog opens once per report.
            if (m_ReportedNumber)
            {
                m_ReportedNumber = false;
                // Result dialog with one entry per check: QR mode shows 5 flags, UWB mode shows 7
                // (adding place and direction and dance range). Retry runs the check again;
                // confirm picks the next stage.
                m_FormationLargeDialog.RefreshLargeDialog(
                    info: new FormationLargeDialog.FormationLargeDialogInfo()
                    {
                        Status = 0,
                        Title = GameEntry.Localization.GetString("60004"),
                        Message = null,
                        LoadProgressActive = false,
                        LoadProgressAnimatorEnabled = true,
                        LoadProgressImageColor = Color.black,
                        CancelButtonActive = false,
                        RetryButtonActive = true,
                        ConfirmButtonActive = true,
                        CancelButtonText = null,
                        RetryButtonText = GameEntry.Localization.GetString("60064"),
                        ConfirmButtonText = GameEntry.Localization.GetString("90002"),
                        CancelButtonAnchoredPosition = new Vector2(0f, -195),
                        RetryButtonAnchoredPosition = new Vector2(-125, -195),
                        ConfirmButtonAnchoredPosition = new Vector2(125f, -195),
                        OnClickCancel = null,
                        OnClickRetry = delegate ()
                        {
                            // Retry clears the flag and runs the whole check again, placement
                            // panel included.
                            m_ReportedNumber = false; // 再次点击自检，先不允许解锁
                            OnTakeOffCheckButtonClickEvent();
                        },
                        OnClickConfirm = delegate ()
                        {
                            m_ReportedNumber = false; // 允许继续解锁
                            // Gate for Allready: QR needs hardware, firmware, dance name and
                            // dance-mode match; UWB also needs place and direction. The location
                            // flag is shown in the dialog but not part of this gate.
                            bool checkResult = CurrentLocationMode == LocationMode.QR ?
                            m_AllDeviceHardwareNormal && m_AllDeviceFirmwareNormal && m_AllDeviceDanceNameNormal && m_DanceMatchLocationMode :
                            m_AllDeviceHardwareNormal && m_AllDeviceFirmwareNormal && m_AllDeviceDanceNameNormal && m_DanceMatchLocationMode && m_AllPlaceAndDirectionNormal;
                            // A failing check stays in TakeOffCheck, so the user can fix the
                            // planes and check again.
                            FormationProgress progress = checkResult ? FormationProgress.Allready : FormationProgress.TakeOffCheck;
                            UpdateFormationFormByFormationProgress(progress);
                        },
                        UploadDelayDateTime = default(DateTime),
                        LocationMode = CurrentLocationMode,
                        CheckResultGroupActive = true,
                        CheckResultArray = CurrentLocationMode == LocationMode.QR ? new bool[]{
                            m_AllDeviceHardwareNormal,
                            m_AllDeviceFirmwareNormal,
                            m_AllDeviceDanceNameNormal,
                            m_DanceMatchLocationMode,
                            m_AllDeviceLocationNormal} :
                            new bool[]{
                            m_AllDeviceHardwareNormal,
                            m_AllDeviceFirmwareNormal,
                            m_AllDeviceDanceNameNormal,
                            m_DanceMatchLocationMode,
                            m_AllDeviceLocationNormal,m_AllPlaceAndDirectionNormal ,m_DanceRangeNormal}
                    });
            }
        }

        /// <summary>
        /// Derives every per-fleet flag from the active items in one pass. It writes the flags only
        /// at the end, so readers never see a half-updated set.
        /// </summary>
        private void GetAllDeviceFlowPositionAndRotationStatus()
        {
            // No items: every flag is false, so the take-off checks fail until planes appear.
            if (m_FormationItems == null || m_FormationItems.Length == 0)
            {
                m_AllDeviceHardwareNormal =
                m_AllDeviceFirmwareNormal =
                m_AllDeviceDanceNameNormal =
                m_AllDeviceDanceNameIsSelectedDanceName =
                m_DanceMatchLocationMode =
                m_AllDeviceLocationNormal =
                m_DanceRangeNormal =
                m_AllLinkedPlaneIdNormal = false;
                m_AllDeviceBatteryNormal = m_AllDeviceInReadyStatusBeforeTakeOff = false;
                m_LowBatteryOrUnReadyStatusPlaneIdHashSet.Clear();
                return;
            }

            bool allDeviceHardwareNormal = true;
            bool allDeviceFirmwareNormal = true;
            bool allDeviceDanceNameNormal = true;
            bool allDeviceDanceNameIsSelectedDanceName = true;
            bool danceMatchLocationMode = true;
            bool allDeviceLocationNormal = true;
            bool allLinkedPlaneIdNormal = true;
            bool allDeviceBatteryNormal = true;
            bool allDeviceInReadyStatusBeforeTakeOff = true;
            HashSet<ushort> planeIdHashSet = new HashSet<ushort>();
            HashSet<ushort> lowBatteryOrUnReadyStatusPlaneIdHashSet = new HashSet<ushort>();

            // An empty loaded dance list makes the dance-mode match false for the whole fleet.
            DanceStepInfo[] danceStepInfos = GameEntry.ExternalData.FullDanceStepInfos;
            if (danceStepInfos == null || danceStepInfos.Length == 0)
            {
                danceMatchLocationMode = false;
            }

            for (int i = 0; i < m_FormationItems.Length; i++)
            {
                // Empty slots (items without a device) are skipped and do not affect any flag.
                if (m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null)
                {
                    continue;
                }

                ushort planeID = m_FormationItems[i].PlaneID;

                // 1 硬件检查
                if (!m_FormationItems[i].HardwareStatus)
                {
                    // A single failing plane makes a flag false; none of the flags can turn true
                    // again within the pass.
                    allDeviceHardwareNormal = false;
                }

                // 2 固件检查
                if (!m_FormationItems[i].SameFirmwareVersion)
                {
                    allDeviceFirmwareNormal = false;
                }

                // 3 本地舞步库检查
                if (!m_FormationItems[i].SameDanceName)
                {
                    allDeviceDanceNameNormal = false;
                }
                if (m_FormationItems[i].DanceFileID != m_StoreDanceStepInfo.fileId)
                {
                    // Compares with the selected dance's fileId, unlike SameDanceName, which is
                    // judged per item.
                    allDeviceDanceNameIsSelectedDanceName = false;
                }

                // 4 二维码和UWB切换相关检查
                if (danceMatchLocationMode)
                {
                    // Checked only while the match is still true, so the first plane without a
                    // dance ID or without a matching entry turns it false for the rest of the
                    // pass.
                    if (string.IsNullOrEmpty(m_FormationItems[i].DanceFileID))
                    {
                        danceMatchLocationMode = false;
                    }
                    else
                    {
                        // The plane's dance file ID must be in the loaded list with a position
                        // type equal to the current mode's byte value.
                        danceMatchLocationMode = Array.FindIndex(danceStepInfos, info => info.fileId == m_FormationItems[i].DanceFileID && info.positionType == (byte)CurrentLocationMode) >= 0;
                    }
                }
                if (!m_FormationItems[i].LocationNormal)
                {
                    allDeviceLocationNormal = false;
                }

                // 5 相同飞机编号检查
                if (allLinkedPlaneIdNormal && !planeIdHashSet.Add(planeID))
                {
                    // HashSet.Add returns false for a repeated ID. Example: IDs 1, 2, 2 turn the
                    // flag false at the third item.
                    allLinkedPlaneIdNormal = false;
                }

                // 6 低电量、待命状态相关检查
                if (!m_FormationItems[i].NormalBattery)
                {
                    allDeviceBatteryNormal = false;
                    // A plane can be added by both the battery and the ready checks; the set keeps
                    // it once.
                    lowBatteryOrUnReadyStatusPlaneIdHashSet.Add(planeID);
                }
                // DroneStatus 0 counts as not ready for take-off.
                if (m_FormationItems[i].DroneStatus == 0)
                {
                    allDeviceInReadyStatusBeforeTakeOff = false;
                    lowBatteryOrUnReadyStatusPlaneIdHashSet.Add(planeID);
                }
            }

            m_AllDeviceHardwareNormal = allDeviceHardwareNormal;
            m_AllDeviceFirmwareNormal = allDeviceFirmwareNormal;
            m_AllDeviceDanceNameNormal = allDeviceDanceNameNormal;
            m_AllDeviceDanceNameIsSelectedDanceName = allDeviceDanceNameIsSelectedDanceName;
            m_DanceMatchLocationMode = danceMatchLocationMode;
            m_AllDeviceLocationNormal = allDeviceLocationNormal;
            m_AllLinkedPlaneIdNormal = allLinkedPlaneIdNormal;
            m_AllDeviceBatteryNormal = allDeviceBatteryNormal;
            m_AllDeviceInReadyStatusBeforeTakeOff = allDeviceInReadyStatusBeforeTakeOff;
            // Swaps in the new set instead of clearing the old one, so a reader such as the
            // warning dialog keeps a complete set.
            m_LowBatteryOrUnReadyStatusPlaneIdHashSet = lowBatteryOrUnReadyStatusPlaneIdHashSet;
        }
        #endregion

        #endregion
        #endregion

        #region 3.7 起飞延时面板

        /// <summary>
        /// Clamps a typed value into 3..30 and writes it back; a non-number restores the stored
        /// delay. Example: "50" becomes "30", "1" becomes "3", "abc" shows the previous value.
        /// </summary>
        private void OnTakeOffDelayInputFieldEndEdit(string value)
        {
            if (int.TryParse(value, out int result))
            {
                // Only the field text is clamped here; m_TakeOffDelayValue changes on confirm.
                result = Mathf.Clamp(result, m_TakeOffDelayMinValue, m_TakeOffDelayMaxValue);
                m_TakeOffDelayInputField.text = $"{result}";
            }
            else
            {
                m_TakeOffDelayInputField.text = $"{m_TakeOffDelayValue}";
            }
        }

        private void OnCancelModifyTakeOffDelayButtonClickEvent()
        {
            ShowOrHideModifyTakeOffDelayPanel(false);
        }

        /// <summary>
        /// Takes the field text (clamped by end-edit) as the new delay, starts the take-off
        /// coroutine and hides the panel.
        /// </summary>
        private void OnConfirmModifyTakeOffDelayButtonClickEvent()
        {
            bool parseResult = int.TryParse(m_TakeOffDelayInputField.text, out int result);
            // A parse failure keeps the previous delay.
            m_TakeOffDelayValue = parseResult ? result : m_TakeOffDelayValue;
            m_TakeOffDelayInputField.text = $"{m_TakeOffDelayValue}";
            TcpGroupCastAllDronesTakeOffOrLandCommand(true);
            ShowOrHideModifyTakeOffDelayPanel(false);
        }

        /// <summary>
        /// Opening fills the field with the stored delay, so edits start from the last confirmed
        /// value.
        /// </summary>
        private void ShowOrHideModifyTakeOffDelayPanel(bool active)
        {
            m_ModifyTakeOffDelayPanel.gameObject.SetActive(active);
            if (active)
            {
                m_TakeOffDelayInputField.text = $"{m_TakeOffDelayValue}";
            }
        }

        #endregion

        #region 3.8 授时、起飞、降落

        /// <summary>
        /// 起飞前检查固件、舞步、定位方式、飞机编号是否正常
        /// </summary>
        private bool CheckAllDevicesInNormalStatusWhenTakeOff()
        {
            // Checks in a fixed order and reports only the first failure, so the user fixes one
            // problem at a time. The hardware flag is not checked here.
            if (!m_AllDeviceFirmwareNormal)
            {
                ShowErrorTip(GameEntry.Localization.GetString("60048"));
                return false;
            }
            if (!m_AllDeviceDanceNameNormal)
            {
                ShowErrorTip(GameEntry.Localization.GetString("60070"));
                return false;
            }
            if (!m_DanceMatchLocationMode)
            {
                ShowErrorTip(GameEntry.Localization.GetString("60072"));
                return false;
            }
            if (!m_AllDeviceDanceNameIsSelectedDanceName)
            {
                ShowErrorTip(GameEntry.Localization.GetString("60074"));
                return false;
            }
            if (!m_AllDeviceLocationNormal)
            {
                // Tip text depends on the mode, since the location source differs.
                ShowErrorTip(CurrentLocationMode == LocationMode.QR ? GameEntry.Localization.GetString("60115") : GameEntry.Localization.GetString("60117"));
                return false;
            }
            // Place, direction and dance range are checked only in UWB mode.
            if (CurrentLocationMode == LocationMode.UWB)
            {
                if (!m_AllPlaceAndDirectionNormal)
                {
                    ShowErrorTip(GameEntry.Localization.GetString("60113"));
                    return false;
                }
                if (!m_DanceRangeNormal)
                {
                    ShowErrorTip(GameEntry.Localization.GetString("60119"));
                    return false;
                }
            }
            if (!m_AllLinkedPlaneIdNormal)
            {
                ShowErrorTip(GameEntry.Localization.GetString("60043"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Error tip dismissed by its predicate once 2.5 s have passed since it was shown.
        /// </summary>
        private void ShowErrorTip(string tips)
        {
            DateTime beginTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(tips, () =>
            {
                return (DateTime.Now - beginTime).TotalSeconds >= 2.5;
            }, TipItem.TipsLevel.Error);
        }

        /// <summary>
        /// 起飞：授时完成后延时起飞；降落：确认后重复发送降落命令
        /// </summary>
        private void TcpGroupCastAllDronesTakeOffOrLandCommand(bool takeOff)
        {
            // true restarts the take-off coroutine at once; false asks for confirmation and then
            // starts the repeated landing.
            if (takeOff)
            {
                Debug.Log("TcpGroupCastAllDronesTakeOffOrLandCommand!");
                // Stopping first means a second confirm replaces the pending take-off instead of
                // running two.
                if (m_TimeSyncCompleteAndTakeOffCoroutine != null)
                {
                    StopCoroutine(m_TimeSyncCompleteAndTakeOffCoroutine);
                }
                m_TimeSyncCompleteAndTakeOffCoroutine = StartCoroutine(TimeSyncCompleteAndTakeOff());
                return;
            }

            UIExtension.OpenDialog(GameEntry.UI,
                content: new DialogParams()
                {
                    Mode = 2,
                    Title = GameEntry.Localization.GetString("90040"),
                    Message = GameEntry.Localization.GetString("90041"),
                    ConfirmText = GameEntry.Localization.GetString("90002"),
                    CancelText = GameEntry.Localization.GetString("90001"),
                    OnClickConfirm = delegate (object userData)
                    {
                        // A new landing replaces one already running.
                        if (m_RepeatLandCoroutine != null)
                        {
                            StopCoroutine(m_RepeatLandCoroutine);
                        }
                        m_RepeatLandCoroutine = StartCoroutine(RepeatLand());
                    }
                });
        }

        /// <summary>
        /// Sends aux setup, then prepare, then take-off to the planes in m_TimeSyncDict, 1 s apart.
        /// All times are fixed at the start, so the countdown and the dance timer share one
        /// take-off instant.
        /// </summary>
        private IEnumerator TimeSyncCompleteAndTakeOff()
        {
            m_ClickAllTakeOff = true;
            // Example: a 3 s delay at 12:00:00 gives take-off at 12:00:03, buttons reset at
            // 12:00:08, and with a 60000 ms duration the dance ends at 12:01:03.
            m_TakeOffDelayDateTime = DateTime.Now.AddSeconds(m_TakeOffDelayValue);
            m_ResetButtonsDateTime = m_TakeOffDelayDateTime.AddSeconds(5);
            // The duration is added as milliseconds to the delay converted to milliseconds.
            int danceMilliseconds = m_TakeOffDelayValue * 1000 + m_StoreDanceStepInfo.duration;
            m_DanceDateTime = DateTime.Now.AddMilliseconds(danceMilliseconds);

            ulong takeOffDelayHighLowBits = DateTimeUtility.GetMillisecond(m_TakeOffDelayDateTime);
            // Absolute take-off time split into 32-bit halves the same way as the time-sync
            // timestamp.
            int takeOffDelayHigh = (int)(takeOffDelayHighLowBits >> 32);
            int takeOffDelayLow = (int)(takeOffDelayHighLowBits & 0xFFFFFFFF);

            string danceStepFolderPath = m_ProcedureMain.DanceStepFolderPath;
            StoreMode storeMode = m_ProcedureMain.StoreMode;
            // Aux setup values for the dance folder, mode and store mode; indices 0 to 3 are sent
            // to each plane.
            short[] auxSetUp = DroneManager.GetAuxSetUp(danceStepFolderPath, CurrentLocationMode, storeMode, out ushort startId, out ushort endId);
            WaitForSeconds waitForSeconds = new WaitForSeconds(1f);

            // 1 发送辅助设置
            foreach (var item in m_TimeSyncDict)
            {
                // Only planes that acknowledged time sync are commanded; the others stay on the
                // ground.
                ushort planeId = item.Key;
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane != null)
                {
                    mavlink_formation_cmd_t aux_SETUP = CommunicationMgr.MavLink.GetFormationCmd_AUX_SETUP(planeId, planeId, auxSetUp[0], auxSetUp[1], auxSetUp[2], auxSetUp[3], 0);
                    linkedPlane.TCP_SendML(aux_SETUP, true);
                }
            }
            // One second between phases, so the take-off message goes out about 2 s after the
            // start while carrying the instant fixed at the start.
            yield return waitForSeconds;

            // 2 发送准备命令
            foreach (var item in m_TimeSyncDict)
            {
                ushort planeId = item.Key;
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane != null)
                {
                    mavlink_formation_cmd_t prepare = CommunicationMgr.MavLink.GetFormationCmd_PREPARE(planeId, planeId, 0);
                    linkedPlane.TCP_SendML(prepare, true);
                }
            }
            yield return waitForSeconds;

            // 3 发送起飞命令
            Debug.Log($"授时完成后起飞,起飞时间:{m_TakeOffDelayDateTime:HH:mm:ss:fff},舞步时间:{m_DanceDateTime:HH:mm:ss:fff},重置按钮时间:{m_ResetButtonsDateTime:HH:mm:ss:fff}");
            // The take-off message carries the absolute take-off time; each plane starts at that
            // instant.
            foreach (var item in m_TimeSyncDict)
            {
                ushort planeId = item.Key;
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane == null)
                {
                    continue;
                }
                NetDevice netDevice = linkedPlane.NetDevice;
                // In QR mode a plane without an active QR location is not sent take-off and is
                // only logged.
                bool qrLocationStatus = netDevice.QRLocationStatus();
                if (CurrentLocationMode == LocationMode.QR && !qrLocationStatus)
                {
                    Debug.LogError($"SN:{netDevice.SN},PlaneID:{netDevice.PlaneID},二维码模式下未开启二维码定位,不允许飞机起飞!");
                }
                else
                {
                    mavlink_formation_cmd_t takeoff = CommunicationMgr.MavLink.GetFormationCmd_Takeoff(takeOffDelayHigh, takeOffDelayLow, planeId, planeId, 0);
                    linkedPlane.TCP_SendML(takeoff, true);
                }
            }
        }

        /// <summary>
        /// 向飞机列表内的飞机发送3次降落命令
        /// </summary>
        private IEnumerator RepeatLand()
        {
            // Clears the take-off state first, so the countdown, dance timer and button lock stop
            // at once.
            m_ClickAllTakeOff = false;
            m_DanceDateTime = m_TakeOffDelayDateTime = m_ResetButtonsDateTime = default;
            WaitForSeconds waitForSeconds = new WaitForSeconds(0.3f);
            // Sends the land command 3 times, 0.3 s apart, to every connected plane with a device,
            // not only the synced ones.
            for (int i = 0; i < 3; i++)
            {
                foreach (var item in GameEntry.DroneMgr.UdpPlaneDict)
                {
                    LinkedPlane linkedPlane = item.Value;
                    if (linkedPlane != null && linkedPlane.NetDevice != null)
                    {
                        ushort planeId = linkedPlane.PlaneID;
                        mavlink_formation_cmd_t land = CommunicationMgr.MavLink.GetFormationCmd_LAND(FormationCmdMode.Program, planeId, planeId, 0);
                        linkedPlane.TCP_SendML(land, true);
                    }
                }
                yield return waitForSeconds;
            }
        }

        /// <summary>
        /// 向飞机列表内的飞机发送授时命令
        /// </summary>
        private void SendTimeSyncToLinkedPlanes()
        {
            // Begins a sync round: clears earlier results, sets the expected count and the
            // deadline, stops any pending take-off or landing, then broadcasts one timestamp.
            m_TimeSyncDict.Clear();
            // Expected count is the size of the connected plane dictionary; completion compares
            // the ACK count with it.
            m_StartTimeSyncLinkedPlanesCount = DroneManager.UdpPlaneDict.Count;
            m_TimeSyncDateTime = DateTime.Now.AddSeconds(m_TimeSyncTimeout);
            if (m_TimeSyncCompleteAndTakeOffCoroutine != null)
            {
                StopCoroutine(m_TimeSyncCompleteAndTakeOffCoroutine);
            }
            m_TimeSyncCompleteAndTakeOffCoroutine = null;
            if (m_RepeatLandCoroutine != null)
            {
                StopCoroutine(m_RepeatLandCoroutine);
            }
            m_RepeatLandCoroutine = null;

            // This time is both the broadcast timestamp and the start of the 200 ms window used by
            // OnFormationAck.
            m_StartTimeSyncDateTime = DateTime.Now;
            // Milliseconds of the broadcast time split into high and low 32-bit halves for the
            // message.
            ulong delayHighLowBits = DateTimeUtility.GetMillisecond(m_StartTimeSyncDateTime);
            int delayHigh = (int)(delayHighLowBits >> 32);
            int delayLow = (int)(delayHighLowBits & 0xFFFFFFFF);
            foreach (var item in DroneManager.UdpPlaneDict)
            {
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane != null && linkedPlane.NetDevice != null)
                {
                    ushort planeId = linkedPlane.PlaneID;
                    mavlink_formation_cmd_t cmd_TimeSync = CommunicationMgr.MavLink.GetFormationCmd_TIME_SYNC(delayHigh, delayLow, planeId, planeId, 1);
                    // Every plane gets the same timestamp; slow responders get a fresh one in
                    // OnFormationAck.
                    linkedPlane.TCP_SendML(cmd_TimeSync, true);
                }
            }
        }

        /// <summary>
        /// 开始授时时打开授时对话框
        /// </summary>
        private void OpenTimeSyncDialogWhenStartTimeSync()
        {
            // Sends the sync first, then shows the waiting dialog. Cancel clears the results and
            // the count, which stops both the ACK handling and the completion check.
            SendTimeSyncToLinkedPlanes();
            m_FormationLargeDialog.RefreshLargeDialog(
                info: new FormationLargeDialog.FormationLargeDialogInfo()
                {
                    Status = 0,
                    Title = GameEntry.Localization.GetString("60097"),
                    Message = GameEntry.Localization.GetString("60098"),
                    LoadProgressActive = true,
                    LoadProgressAnimatorEnabled = true,
                    LoadProgressImageColor = Color.black,
                    CancelButtonActive = true,
                    RetryButtonActive = false,
                    ConfirmButtonActive = false,
                    CancelButtonText = GameEntry.Localization.GetString("90001"),
                    RetryButtonText = null,
                    ConfirmButtonText = null,
                    CancelButtonAnchoredPosition = new Vector2(0f, -195),
                    RetryButtonAnchoredPosition = new Vector2(-125, -195),
                    ConfirmButtonAnchoredPosition = new Vector2(125f, -195),
                    OnClickCancel = delegate ()
                    {
                        m_TimeSyncDict.Clear();
                        m_StartTimeSyncLinkedPlanesCount = 0;
                    },
                    OnClickRetry = null,
                    OnClickConfirm = null,
                    UploadDelayDateTime = default(DateTime),
                    LocationMode = CurrentLocationMode,
                    CheckResultGroupActive = false,
                    CheckResultArray = null
                });
        }

        /// <summary>
        /// 授时完成或超时后打开授时结果对话框
        /// </summary>
        private void OpenTimeSyncDialogWhenTimeSyncComplete()
        {
            // Nothing to do unless a sync round is in progress.
            if (m_StartTimeSyncLinkedPlanesCount <= 0)
            {
                return;
            }
            TimeSpan timeSpan = m_TimeSyncDateTime - DateTime.Now;
            // Ends when every expected plane has acknowledged or the deadline passes. Example: 8
            // planes and 6 ACKs by the 10 s deadline give 6 successes and 2 failures.
            if (m_TimeSyncDict.Count == m_StartTimeSyncLinkedPlanesCount || timeSpan.TotalSeconds < 0)
            {
                int successCount = m_TimeSyncDict.Count;
                int failureCount = m_StartTimeSyncLinkedPlanesCount - successCount;
                // Zeroing the count makes this run once per round and makes later ACKs be ignored.
                m_StartTimeSyncLinkedPlanesCount = 0;
                // Result dialog; confirm opens the take-off delay panel, which starts take-off for
                // the planes in m_TimeSyncDict.
                m_FormationLargeDialog.RefreshLargeDialog(
                    info: new FormationLargeDialog.FormationLargeDialogInfo()
                    {
                        Status = 1,
                        Title = GameEntry.Localization.GetString("60097"),
                        Message = string.Format(GameEntry.Localization.GetString("60101"), successCount, failureCount),
                        LoadProgressActive = true,
                        LoadProgressAnimatorEnabled = false,
                        LoadProgressImageColor = Color.white,
                        CancelButtonActive = true,
                        RetryButtonActive = false,
                        ConfirmButtonActive = true,
                        CancelButtonText = GameEntry.Localization.GetString("90001"),
                        RetryButtonText = null,
                        ConfirmButtonText = GameEntry.Localization.GetString("60019"),
                        CancelButtonAnchoredPosition = new Vector2(-125f, -195),
                        RetryButtonAnchoredPosition = new Vector2(-125, -195),
                        ConfirmButtonAnchoredPosition = new Vector2(125f, -195),
                        OnClickCancel = null,
                        OnClickRetry = null,
                        OnClickConfirm = delegate ()
                        {
                            // The delay panel's confirm button is the step that actually starts
                            // take-off.
                            ShowOrHideModifyTakeOffDelayPanel(true);
                        },
                        UploadDelayDateTime = default(DateTime),
                        LocationMode = CurrentLocationMode,
                        CheckResultGroupActive = false,
                        CheckResultArray = null
                    });
            }
        }

        #endregion

        #region 3.9 测试功能

        /// <summary>
        /// Developer toggle: flips the stored switch and sends QR on or off to every connected
        /// plane, even when the dictionary is empty (then only logged).
        /// </summary>
        private void OnTestQRButtonClickEvent()
        {
            // Flipped before the empty check, so the button color changes even when nothing is
            // sent.
            m_TestQRSwitchOn = !m_TestQRSwitchOn;

            if (DroneManager.UdpPlaneDict.Count == 0)
            {
                Debug.Log($"测试功能：当前没有连接任何飞机,不需要开启/关闭二维码定位! {DateTime.Now:HH:mm:ss:fff}"); // 用于调试二维码定位
                return;
            }

            string s = m_TestQRSwitchOn ? "开启" : "关闭";
            Debug.Log($"测试功能：开始向飞机列表内的飞机发送{s}二维码定位命令! {DateTime.Now:HH:mm:ss:fff}"); // 用于调试二维码定位
            foreach (var item in DroneManager.UdpPlaneDict)
            {
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane != null && linkedPlane.NetDevice != null)
                {
                    ushort planeId = linkedPlane.PlaneID;
                    mavlink_plane_command_t switches = CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(m_TestQRSwitchOn, planeId);
                    // Sent with false as the second argument, unlike the mode confirm, which
                    // passes true.
                    linkedPlane.TCP_SendML(switches, false);
                }
            }
            Debug.Log($"测试功能：向飞机列表内的飞机发送{s}二维码定位命令完成! {DateTime.Now:HH:mm:ss:fff}"); // 用于调试二维码定位
        }

        /// <summary>
        /// Accepts any integer as the timeout in seconds; a non-number resets it to 20. A value of
        /// 0 or less makes the first completion check after an upload starts report the result.
        /// </summary>
        private void OnUploadTimeoutInputFieldEndEdit(string value)
        {
            bool parseResult = int.TryParse(value, out int result);
            m_UploadTimeout = parseResult ? result : 20;
            m_UploadTimeoutInputField.text = $"{m_UploadTimeout}";
        }

        /// <summary>
        /// White means the last QR switch sent was on, black means off.
        /// </summary>
        private void RefreshTestQRButtonColor()
        {
            if (m_TestQRSwitchOn)
            {
                m_TestQRButton.image.color = Color.white;
            }
            else
            {
                m_TestQRButton.image.color = Color.black;
            }
        }
        /// <summary>
        /// Debug listing of every network device with its byte ID, BindClient and whether it has a
        /// TCP client.
        /// </summary>
        private void UpdateNetDeviceText()
        {
            if (m_NetDeviceText == null)
            {
                return;
            }
            // An empty network shows the zero-count text instead of the list.
            if (DroneManager.NetDeviceDict.Count <= 0)
            {
                m_NetDeviceText.text = "在线飞机数量为0";
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var item in DroneManager.NetDeviceDict)
            {
                NetDevice netDevice = item.Value;
                if (netDevice == null)
                {
                    continue;
                }
                sb.Append("ID(byte):");
                sb.Append(netDevice.t232.plane_id);
                sb.Append(" BindClient:");
                sb.Append(netDevice.BindClient);
                sb.Append(" Tcp:");
                sb.Append(netDevice.tcpClient != null);
                sb.AppendLine();
            }

            m_NetDeviceText.text = sb.ToString();
        }

        /// <summary>
        /// Debug listing of the connected planes with their ushort ID, BindClient and TCP state;
        /// entries without a device are skipped.
        /// </summary>
        private void UpdateUdpPlaneText()
        {
            if (m_UdpPlaneText == null)
            {
                return;
            }
            if (DroneManager.UdpPlaneDict.Count <= 0)
            {
                m_UdpPlaneText.text = "在线飞机数量为0";
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var item in DroneManager.UdpPlaneDict)
            {
                LinkedPlane linkedPlane = item.Value;
                if (linkedPlane == null || linkedPlane.NetDevice == null)
                {
                    continue;
                }
                NetDevice netDevice = linkedPlane.NetDevice;
                sb.Append("ID(ushort):");
                sb.Append(netDevice.PlaneID);
                sb.Append(" BindClient:");
                sb.Append(netDevice.BindClient);
                sb.Append(" Tcp:");
                sb.Append(netDevice.tcpClient != null);
                sb.AppendLine();
            }

            m_UdpPlaneText.text = sb.ToString();
        }
        #endregion
        #endregion

        #region 4 Tips

        /// <summary>
        /// Statuses already tipped during this flight, with the SN that caused each. A status tips
        /// once when it appears and can tip again only after it has cleared.
        /// </summary>
        private readonly Dictionary<AbnormalStatus, string> m_AbnormalStatusDict = new Dictionary<AbnormalStatus, string>();
        /// <summary>
        /// Status kinds; the flight check produces only LowBattery, AbnormalFlow and AbnormalTOF.
        /// </summary>
        private enum AbnormalStatus : byte
        {
            NoTakeOff = 1,
            AbnormalLanding = 2,
            PilotDisconnect = 3,
            LowBattery = 4,
            AbnormalFlow = 5,
            AbnormalPosition = 6,
            AbnormalTOF = 7,
            StationDisconnect = 8,
            AbnormalStationPosition = 9
        }

        /// <summary>
        /// 飞行中刷新飞机的异常状态：新出现的异常状态弹出提示
        /// </summary>
        private void RefreshAbnormalStatusWhenFlying()
        {
            // When nothing is flying or no plane is connected, the memory is cleared, so the next
            // flight tips again from scratch.
            if (!DroneManager.PilotInFlight(false) || DroneManager.UdpPlaneDict.Count <= 0)
            {
                m_AbnormalStatusDict.Clear();
                return;
            }

            // Snapshot of the connected planes so the scan is not affected by changes to the
            // dictionary.
            LinkedPlane[] linkedPlanes = DroneManager.UdpPlaneDict.Values.ToArray();
            Dictionary<AbnormalStatus, string> abnormalStatusDict = GetLinkedPlanesWhichAreAbnormalStatus(linkedPlanes);
            RefreshAbnormalStatus(abnormalStatusDict, AbnormalStatus.LowBattery, "60080");
            RefreshAbnormalStatus(abnormalStatusDict, AbnormalStatus.AbnormalFlow, "60081");
            RefreshAbnormalStatus(abnormalStatusDict, AbnormalStatus.AbnormalTOF, "60083");
        }

        /// <summary>
        /// Edge detection per status: new shows a tip and remembers it, still present updates the
        /// SN silently, gone forgets it. Example: low battery appears in frame 1 and tips; frames 2
        /// to 9 stay silent; it clears in frame 10; a return in frame 11 tips again.
        /// </summary>
        private void RefreshAbnormalStatus(Dictionary<AbnormalStatus, string> abnormalStatusDict, AbnormalStatus abnormalStatus, string tipsKey)
        {
            if (abnormalStatusDict.TryGetValue(abnormalStatus, out string sn))
            {
                if (m_AbnormalStatusDict.ContainsKey(abnormalStatus))
                {
                    m_AbnormalStatusDict[abnormalStatus] = sn;
                }
                else
                {
                    m_AbnormalStatusDict.Add(abnormalStatus, sn);
                    ShowErrorTip(GameEntry.Localization.GetString(tipsKey));
                }
            }
            else if (m_AbnormalStatusDict.ContainsKey(abnormalStatus))
            {
                m_AbnormalStatusDict.Remove(abnormalStatus);
            }
        }

        /// <summary>
        /// Scans only planes with DroneStatus 1 and keeps the SN of the first plane found for each
        /// status.
        /// </summary>
        private Dictionary<AbnormalStatus, string> GetLinkedPlanesWhichAreAbnormalStatus(LinkedPlane[] linkedPlanes)
        {
            Dictionary<AbnormalStatus, string> abnormalStatusDict = new Dictionary<AbnormalStatus, string>();
            for (int i = 0; linkedPlanes != null && i < linkedPlanes.Length; i++)
            {
                LinkedPlane linkedPlane = linkedPlanes[i];
                // Planes without a device or with another DroneStatus are skipped.
                if (linkedPlane.NetDevice == null || linkedPlane.DroneStatus != 1)
                {
                    continue;
                }
                // Battery at 10 or below counts as low.
                if (linkedPlane.BatteryVolume <= 10 && !abnormalStatusDict.ContainsKey(AbnormalStatus.LowBattery))
                {
                    abnormalStatusDict.Add(AbnormalStatus.LowBattery, linkedPlane.SN);
                }
                if (!linkedPlane.NetDevice.FlowStatus() && !abnormalStatusDict.ContainsKey(AbnormalStatus.AbnormalFlow))
                {
                    abnormalStatusDict.Add(AbnormalStatus.AbnormalFlow, linkedPlane.SN);
                }
                if (!linkedPlane.NetDevice.TOFStatus() && !abnormalStatusDict.ContainsKey(AbnormalStatus.AbnormalTOF))
                {
                    abnormalStatusDict.Add(AbnormalStatus.AbnormalTOF, linkedPlane.SN);
                }
            }
            return abnormalStatusDict;
        }

        #endregion

        #region 5 刷新界面

        /// <summary>
        /// 飞机开始自检后需要刷新界面：开始载入遮罩 - 等待几秒钟 - 获取编队执飞场景、存在该场景的飞机列表
        /// </summary>
        private IEnumerator WaitSelfCheckTimeOut()
        {
            // Loading, then after m_WaitSelfCheckTimeOutInterval seconds (2 s) UploadDance; the
            // handle is kept so close and skip can stop it.
            UpdateFormationFormByFormationProgress(FormationProgress.Loading);
            yield return new WaitForSeconds(m_WaitSelfCheckTimeOutInterval);
            UpdateFormationFormByFormationProgress(FormationProgress.UploadDance);
        }

        /// <summary>
        /// 刷新按钮/提示文本/飞机列表的状态
        /// </summary>
        private void UpdateFormationFormByFormationProgress(FormationProgress progress)
        {
            // Single place that changes the stage; each branch sets the full visible button set,
            // so calling it twice with the same stage is harmless.
            CurrentFormationProgress = progress;
            if (progress == FormationProgress.Preparing)
            {
                // Preparing: only the router hint, the store and the connect button are shown.
                m_EmptyPilotRectTransform.gameObject.SetActive(true);
                m_LoadingPilotRectTransform.gameObject.SetActive(false);
                m_FormationScrollView.gameObject.SetActive(false);

                m_StoreButton.gameObject.SetActive(true);
                m_AdjustButton.gameObject.SetActive(false);
                m_UploadButton.gameObject.SetActive(false);
                m_ConnectButton.gameObject.SetActive(true);
                m_TakeOffButton.gameObject.SetActive(false);
                m_TakeOffCheckButton.gameObject.SetActive(false);
                m_ReUploadButton.gameObject.SetActive(false);
                m_ReTakeOffCheckButton.gameObject.SetActive(false);

                // The mode button stays clickable and fully opaque up to UploadDance.
                m_LocationModeButton.image.raycastTarget = true;
                m_LocationModeIcon.color = m_LocationModeButton.image.color = new Color(1f, 1f, 1f, 1f);
            }
            else if (progress == FormationProgress.Loading)
            {
                // Loading: the loading hint and the store button are shown; connect is hidden.
                m_EmptyPilotRectTransform.gameObject.SetActive(false);
                m_LoadingPilotRectTransform.gameObject.SetActive(true);
                m_FormationScrollView.gameObject.SetActive(false);

                m_StoreButton.gameObject.SetActive(true);
                m_AdjustButton.gameObject.SetActive(false);
                m_UploadButton.gameObject.SetActive(false);
                m_ConnectButton.gameObject.SetActive(false);
                m_TakeOffButton.gameObject.SetActive(false);
                m_TakeOffCheckButton.gameObject.SetActive(false);
                m_ReUploadButton.gameObject.SetActive(false);
                m_ReTakeOffCheckButton.gameObject.SetActive(false);

                m_LocationModeButton.image.raycastTarget = true;
                m_LocationModeIcon.color = m_LocationModeButton.image.color = new Color(1f, 1f, 1f);
            }
            else if (progress == FormationProgress.UploadDance)
            {
                // UploadDance: the list, store, adjust and upload buttons are shown.
                m_EmptyPilotRectTransform.gameObject.SetActive(false);
                m_LoadingPilotRectTransform.gameObject.SetActive(false);
                m_FormationScrollView.gameObject.SetActive(true);

                m_StoreButton.gameObject.SetActive(true);
                m_AdjustButton.gameObject.SetActive(true);
                m_UploadButton.gameObject.SetActive(true);
                m_ConnectButton.gameObject.SetActive(false);
                m_TakeOffButton.gameObject.SetActive(false);
                m_TakeOffCheckButton.gameObject.SetActive(false);
                m_ReUploadButton.gameObject.SetActive(false);
                m_ReTakeOffCheckButton.gameObject.SetActive(false);

                m_LocationModeButton.image.raycastTarget = true;
                m_LocationModeIcon.color = m_LocationModeButton.image.color = new Color(1f, 1f, 1f);
            }
            else if (progress == FormationProgress.TakeOffCheck || progress == FormationProgress.AbortTakeOffCheck)
            {
                // Both check stages: the check and both "re" buttons are shown; upload and
                // take-off are hidden.
                m_EmptyPilotRectTransform.gameObject.SetActive(false);
                m_LoadingPilotRectTransform.gameObject.SetActive(false);
                m_FormationScrollView.gameObject.SetActive(true);

                m_StoreButton.gameObject.SetActive(true);
                m_AdjustButton.gameObject.SetActive(true);
                m_UploadButton.gameObject.SetActive(false);
                m_ConnectButton.gameObject.SetActive(false);
                m_TakeOffButton.gameObject.SetActive(false);
                m_TakeOffCheckButton.gameObject.SetActive(true);
                m_ReUploadButton.gameObject.SetActive(true);
                m_ReTakeOffCheckButton.gameObject.SetActive(true);

                // From the check onwards the mode button ignores clicks and is drawn at 0.6 alpha,
                // so the location mode cannot change after the check.
                m_LocationModeButton.image.raycastTarget = false;
                m_LocationModeIcon.color = m_LocationModeButton.image.color = new Color(1f, 1f, 1f, 0.6f);
            }
            else if (progress == FormationProgress.Allready)
            {
                // Allready: the take-off button replaces the check button.
                m_EmptyPilotRectTransform.gameObject.SetActive(false);
                m_LoadingPilotRectTransform.gameObject.SetActive(false);
                m_FormationScrollView.gameObject.SetActive(true);

                m_StoreButton.gameObject.SetActive(true);
                m_AdjustButton.gameObject.SetActive(true);
                m_UploadButton.gameObject.SetActive(false);
                m_ConnectButton.gameObject.SetActive(false);
                m_TakeOffButton.gameObject.SetActive(true);
                m_TakeOffCheckButton.gameObject.SetActive(false);
                m_ReUploadButton.gameObject.SetActive(true);
                m_ReTakeOffCheckButton.gameObject.SetActive(true);

                m_LocationModeButton.image.raycastTarget = false;
                m_LocationModeIcon.color = m_LocationModeButton.image.color = new Color(1f, 1f, 1f, 0.6f);
            }
        }

        /// <summary>
        /// AbortTakeOffCheck has no branch here, so the text from the previous stage remains.
        /// </summary>
        private void UpdateTipsText()
        {
            if (CurrentFormationProgress == FormationProgress.Preparing)
            {
                m_TipsText.text = GameEntry.Localization.GetString("60001");
            }
            else if (CurrentFormationProgress == FormationProgress.Loading)
            {
                m_TipsText.text = GameEntry.Localization.GetString("60002");
            }
            else if (CurrentFormationProgress == FormationProgress.UploadDance)
            {
                m_TipsText.text = GameEntry.Localization.GetString("60003");
            }
            else if (CurrentFormationProgress == FormationProgress.TakeOffCheck)
            {
                m_TipsText.text = GameEntry.Localization.GetString("60004");
            }
            else if (CurrentFormationProgress == FormationProgress.Allready)
            {
                // In Allready the text shows the flying message, or a pass or fail message from
                // the same flags as the tip; QR checks 5 flags and UWB 7.
                bool takeOffCheckResult;
                if (CurrentLocationMode == LocationMode.QR)
                {
                    takeOffCheckResult = m_AllDeviceHardwareNormal && m_AllDeviceFirmwareNormal && m_AllDeviceDanceNameNormal && m_DanceMatchLocationMode && m_AllDeviceLocationNormal;
                }
                else
                {
                    takeOffCheckResult = m_AllDeviceHardwareNormal && m_AllDeviceFirmwareNormal && m_AllDeviceDanceNameNormal && m_DanceMatchLocationMode && m_AllDeviceLocationNormal && m_AllPlaceAndDirectionNormal && m_DanceRangeNormal;
                }
                m_TipsText.text = PilotInFlight ? GameEntry.Localization.GetString("50210") : (takeOffCheckResult ? GameEntry.Localization.GetString("60006") : GameEntry.Localization.GetString("60005"));
            }
        }
        #endregion

        #region 6 界面刷新相关方法
        #region 6.1 舞步信息、定位模式图标、倒计时
        #region 刷新舞步信息、定位模式图标
        /// <summary>
        /// Keeps the dance shown in step with the procedure: early stages follow it directly, later
        /// stages drop back to UploadDance when the dance changes. It also warns once per folder
        /// change if the UWB station range does not fit.
        /// </summary>
        private void RefreshDanceInfoText()
        {
            // With no procedure, it is fetched again, the dance is reset and the no-dance text is
            // shown; the rest waits for the next frame.
            if (m_ProcedureMain == null)
            {
                m_ProcedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
                m_StoreDanceStepInfo = default(DanceStepInfo);
                m_DanceInfoText.text = GameEntry.Localization.GetString("60008");
                return;
            }

            // Before the check, the form follows the procedure's dance on every frame.
            if (CurrentFormationProgress == FormationProgress.Preparing || CurrentFormationProgress == FormationProgress.Loading || CurrentFormationProgress == FormationProgress.UploadDance)
            {
                m_StoreDanceStepInfo = m_ProcedureMain.DanceStepInfo;
            }
            else
            {
                // TakeOffCheck、Allready、AbortTakeOffCheck
                if (m_StoreDanceStepInfo.fileId != m_ProcedureMain.DanceStepInfo.fileId)
                {
                    // A dance changed after the check invalidates the upload, so the stage returns
                    // to UploadDance first and then the new dance is taken.
                    UpdateFormationFormByFormationProgress(FormationProgress.UploadDance);
                    m_StoreDanceStepInfo = m_ProcedureMain.DanceStepInfo;
                }
            }

            string danceName = GameEntry.ExternalData.GetDanceStepName(m_StoreDanceStepInfo);
            // An empty name shows the no-dance text.
            if (string.IsNullOrEmpty(danceName))
            {
                m_DanceInfoText.text = GameEntry.Localization.GetString("60008");
            }
            else
            {
                // Names longer than 10 characters are cut to their first 10. Example: a
                // 14-character name shows its first 10.
                string storeDanceName = danceName.Length > 10 ? danceName.Substring(0, 10) : danceName;
                m_DanceInfoText.text = string.Format(GameEntry.Localization.GetString("60009"), storeDanceName, m_StoreDanceStepInfo.dronenum);
            }

            // Runs only when the folder path changes, so the range tip appears once per dance
            // change.
            if (!string.IsNullOrEmpty(m_ProcedureMain.DanceStepFolderPath) && m_DanceStepFolderPath != m_ProcedureMain.DanceStepFolderPath)
            {
                m_DanceStepFolderPath = m_ProcedureMain.DanceStepFolderPath;
                // Range check only in UWB mode with calibrated stations; a result of -1 or any
                // other non-zero value picks one of the two tips.
                if (CurrentLocationMode == LocationMode.UWB && GameEntry.StationModule.StationCalibrated)
                {
                    int rangeState = GameEntry.StationModule.CheckStationRangeStatus(m_DanceStepFolderPath);
                    if (rangeState != 0)
                    {
                        string tips = rangeState == -1 ? "舞步范围＜基站范围，请依据舞步摆放图，进行基站标定" : "舞步范围＞基站范围，请依据舞步摆放图，进行基站标定";
                        GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                    }
                }
            }
        }
        #endregion

        #region 刷新起飞剩余时间

        /// <summary>
        /// Shows the time left until the dance ends, only while flying; before take-off or after
        /// the end it is blank.
        /// </summary>
        private void RefreshDanceTimeText()
        {
            if (!PilotInFlight)
            {
                m_DanceTimeText.text = null;
                return;
            }
            TimeSpan ts = m_DanceDateTime - DateTime.Now;
            if (ts.TotalSeconds < 0)
            {
                m_DanceTimeText.text = null;
                return;
            }
            // Minutes and seconds parts only, each two digits. Example: 125 s left shows "02:05";
            // whole hours are not shown.
            m_DanceTimeText.text = $"{ts.Minutes:D2}:{ts.Seconds:D2}";
        }
        #endregion

        #region 刷新按钮交互性
        /// <summary>
        /// 点击起飞后禁止点击相关按钮，超过重置时间或飞机已起飞后恢复点击状态.
        /// </summary>
        private void RefreshButtonsRaycastTargetByPilotInFlightStatus()
        {
            // Unlocks once the reset time passes or the planes are flying, whichever comes first.
            if (m_ClickAllTakeOff)
            {
                TimeSpan timeSpan = DateTime.Now - m_ResetButtonsDateTime;
                // The reset time is the take-off instant plus 5 s, so a take-off that never lifts
                // off unlocks 5 s after its instant.
                if (timeSpan.TotalSeconds > 0 || PilotInFlight)
                {
                    m_ClickAllTakeOff = false;
                }
            }

            Color disableColor = new Color(0.7f, 0.7f, 0.7f, 0.6f);
            Color enableColor = new Color(1f, 1f, 1f, 1f);

            // The take-off button is greyed and ignores clicks only between pressing take-off and
            // lift-off.
            if (m_ClickAllTakeOff && !PilotInFlight)
            {
                m_TakeOffButton.image.raycastTarget = false;
                m_TakeOffButton.image.color = disableColor;
                m_TakeOffButtonText.color = disableColor;
            }
            else
            {
                m_TakeOffButton.image.raycastTarget = true;
                m_TakeOffButton.image.color = enableColor;
                m_TakeOffButtonText.color = enableColor;
            }

            // In Allready, store, adjust, re-upload and re-check are locked while take-off is
            // pending or planes fly, so no one changes the dance or the check mid-flight.
            if (CurrentFormationProgress == FormationProgress.Allready && (m_ClickAllTakeOff || PilotInFlight))
            {
                m_StoreButton.image.raycastTarget = m_AdjustButton.image.raycastTarget = false;
                m_StoreButton.image.color = m_AdjustButton.image.color = disableColor;
                m_StoreButtonText.color = m_AdjustButtonText.color = disableColor;

                m_ReUploadButton.image.raycastTarget = m_ReTakeOffCheckButton.image.raycastTarget = false;
                m_ReUploadButton.image.color = m_ReTakeOffCheckButton.image.color = disableColor;
                m_ReUploadButtonText.color = m_ReTakeOffCheckButtonText.color = disableColor;
            }
            else
            {
                m_StoreButton.image.raycastTarget = m_AdjustButton.image.raycastTarget = true;
                m_StoreButton.image.color = m_AdjustButton.image.color = enableColor;
                m_StoreButtonText.color = m_AdjustButtonText.color = enableColor;

                m_ReUploadButton.image.raycastTarget = m_ReTakeOffCheckButton.image.raycastTarget = true;
                m_ReUploadButton.image.color = m_ReTakeOffCheckButton.image.color = enableColor;
                m_ReUploadButtonText.color = m_ReTakeOffCheckButtonText.color = enableColor;
            }
        }
        #endregion
        #endregion

        #region 6.2 刷新起飞倒计时

        /// <summary>
        /// Countdown visible while the take-off instant is ahead; when the time is default, it is
        /// in the past and the panel hides.
        /// </summary>
        private void RefreshTakeOffCountDownPanel()
        {
            TimeSpan timeSpan = m_TakeOffDelayDateTime - DateTime.Now;
            bool active = timeSpan.TotalSeconds > 0;
            if (m_TakeOffCountDownPanel.gameObject.activeSelf != active)
            {
                m_TakeOffCountDownPanel.gameObject.SetActive(active);
            }
            // Rounds to whole seconds. Example: 2.6 s left shows "3".
            m_TakeOffCountDownText.text = $"{timeSpan.TotalSeconds:F0}";
        }
        #endregion

        #region 6.3 刷新起飞、降落按钮的状态

        private void RefrshTakeOffButtonSpriteAndText()
        {
            #region 截至目前为止飞机是否正在飞行

            // Read from the drone manager each frame; every other per-frame step reads this
            // property.
            PilotInFlight = DroneManager.PilotInFlight(true);

            #endregion

            // The button label follows the flight state: take-off when grounded, land when flying.
            m_TakeOffButtonText.text = PilotInFlight ? GameEntry.Localization.GetString("60020") : GameEntry.Localization.GetString("60019");
        }
        #endregion

        #region 6.5 刷新飞机列表的Active、Selected
        /// <summary>
        /// Rebuilds the list each frame: the item array, the sorted planes, the slot count, then
        /// each active item's version and dance flags against the fleet-wide values.
        /// </summary>
        private void ShowOrHideFormationItems()
        {
            if (m_FormationItemsParent)
            {
                // Includes inactive items, so pooled slots are reused rather than cloned again.
                m_FormationItems = m_FormationItemsParent.GetComponentsInChildren<FormationItem>(true);
            }

            // Slot count is at least the dance's drone count, or 8 with no dance selected.
            int count = m_StoreDanceStepInfo.dronenum != 0 ? m_StoreDanceStepInfo.dronenum : 8;
            // Acts as a maximum. Example: no dance and 3 planes give 8 slots, 5 of them empty; a
            // dance for 10 with 12 planes gives 12.
            int udpPlaneDictCount = Mathf.Clamp(DroneManager.UdpPlaneDict.Count, count, int.MaxValue);
            // Null when no plane is connected; callers check for null or length 0.
            m_SortedLinkedPlanes = null;
            if (DroneManager.UdpPlaneDict.Count > 0)
            {
                List<LinkedPlane> sortedLinkedPlanes = new List<LinkedPlane>(DroneManager.UdpPlaneDict.Values);
                // Sorted by PlaneID ascending, so slot order and command order stay stable when
                // planes join, leave or change the dictionary order.
                sortedLinkedPlanes.Sort((a, b) => a.PlaneID.CompareTo(b.PlaneID));
                m_SortedLinkedPlanes = sortedLinkedPlanes.ToArray();
            }

            int length = m_FormationItems == null ? 0 : m_FormationItems.Length;
            // Grows the list when more slots are needed, otherwise hides the extra slots.
            if (length <= udpPlaneDictCount)
            {
                ShowFormationItems(length, udpPlaneDictCount, m_SortedLinkedPlanes);
            }
            else
            {
                HideFormationItems(length, udpPlaneDictCount, m_SortedLinkedPlanes);
            }

            // Gets the fleet-wide system version, firmware version and dance ID that items are
            // compared with, plus the IDs that do not match.
            GameEntry.DroneMgr.GetMaxSameValue(out List<ushort> misMatchIds, out ushort maxSystemVersion, out ushort maxFirmwareVersion, out string maxDanceFileID);
            // A selected dance's fileId is used as the reference; only with no dance does the
            // reported dance ID apply.
            maxDanceFileID = string.IsNullOrEmpty(m_StoreDanceStepInfo.fileId) ? maxDanceFileID : m_StoreDanceStepInfo.fileId;

            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i].gameObject.activeSelf)
                {
                    ushort planeID = m_FormationItems[i].PlaneID;
                    ushort systemVersion = m_FormationItems[i].SystemVersion;
                    ushort firmwareVersion = m_FormationItems[i].FirmwareVersion;
                    string danceFileID = m_FormationItems[i].DanceFileID;

                    // An item is selected when both its system and firmware versions equal the
                    // fleet values; checkVersion also needs its ID outside the mismatch list and
                    // the right dance.
                    bool selected = systemVersion == maxSystemVersion && firmwareVersion == maxFirmwareVersion;
                    bool checkDanceID = danceFileID == maxDanceFileID;
                    bool checkVersion = !misMatchIds.Contains(planeID) && selected && checkDanceID;
                    m_FormationItems[i].OnUpdate(checkVersion, selected, checkDanceID);
                }
            }
        }

        /// <summary>
        /// Fills slots 0 to count-1 with the sorted planes; slots past the plane count get a null
        /// device and show empty. Missing slots are cloned from the prefab.
        /// </summary>
        private void ShowFormationItems(int length, int udpPlaneDictCount, LinkedPlane[] linkedPlanes)
        {
            int sortedLinkedPlanesCount = linkedPlanes == null ? 0 : linkedPlanes.Length;
            for (int i = 0; i < udpPlaneDictCount; i++)
            {
                NetDevice netDevice = i >= sortedLinkedPlanesCount ? null : linkedPlanes[i].NetDevice;
                if (i < length)
                {
                    m_FormationItems[i].gameObject.SetActive(true);
                    m_FormationItems[i].Initialize(netDevice, false);
                    // Removing before adding keeps exactly one subscription even though this runs
                    // every frame.
                    m_FormationItems[i].InfoButtonClickEvent -= UpdateFormationItemBackgroundWhenClicked;
                    m_FormationItems[i].InfoButtonClickEvent += UpdateFormationItemBackgroundWhenClicked;
                }
                else
                {
                    // Cloned under the list parent, so the next GetComponentsInChildren picks it
                    // up.
                    FormationItem formationItem = Instantiate(m_FormationItemPrefab, m_FormationItemsParent);
                    formationItem.Initialize(netDevice, false);
                    formationItem.InfoButtonClickEvent -= UpdateFormationItemBackgroundWhenClicked;
                    formationItem.InfoButtonClickEvent += UpdateFormationItemBackgroundWhenClicked;
                }
            }
            // Reads the items again so the array includes the clones made above.
            if (m_FormationItemsParent)
            {
                m_FormationItems = m_FormationItemsParent.GetComponentsInChildren<FormationItem>(true);
            }
        }

        /// <summary>
        /// Deactivates and shuts down slots past the count, and refreshes the rest like
        /// ShowFormationItems; slots are kept for reuse.
        /// </summary>
        private void HideFormationItems(int length, int udpPlaneDictCount, LinkedPlane[] linkedPlanes)
        {
            int sortedLinkedPlanesCount = linkedPlanes == null ? 0 : linkedPlanes.Length;
            for (int i = 0; i < length; i++)
            {
                if (i >= udpPlaneDictCount)
                {
                    m_FormationItems[i].gameObject.SetActive(false);
                    m_FormationItems[i].Shutdown();
                }
                else
                {
                    // Slots past the plane count but within the minimum stay visible with a null
                    // device.
                    NetDevice netDevice = i >= sortedLinkedPlanesCount ? null : linkedPlanes[i].NetDevice;
                    m_FormationItems[i].gameObject.SetActive(true);
                    m_FormationItems[i].Initialize(netDevice, false);
                    m_FormationItems[i].InfoButtonClickEvent -= UpdateFormationItemBackgroundWhenClicked;
                    m_FormationItems[i].InfoButtonClickEvent += UpdateFormationItemBackgroundWhenClicked;
                }
            }
        }

        #region 6.6 飞机详细信息
        /// <summary>
        /// Raised by the detail panel when it closes itself, so the selection is dropped.
        /// </summary>
        private void OnCloseFormationDetailPanelEvent()
        {
            m_SelectedFormationItem = null;
        }

        /// <summary>
        /// Opens the detail panel for the clicked item and tells the planes: OPERATE 1 to the
        /// clicked plane, 0 to every other active plane with a device, matched by SN.
        /// </summary>
        private void UpdateFormationItemBackgroundWhenClicked(FormationItem formationItem)
        {
            // 1 调整飞机列表、详细信息面板的区域
            UpdateFormationItemsAndDetailPanelArea(true, formationItem);

            // 2 调整选中飞机的背景,取消未选中飞机的选中状态
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                // Skips inactive or empty slots and does nothing when the clicked item has no
                // device.
                if (!m_FormationItems[i].gameObject.activeSelf || m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null || formationItem == null || formationItem.NetDevice == null)
                {
                    continue;
                }

                if (m_FormationItems[i].SN != formationItem.NetDevice.SN) // 未被选中的其它飞机
                {
                    m_FormationItems[i].Selected = false;
                    OperateFormationDrones(0, m_FormationItems[i].NetDevice);
                }
                else
                {
                    OperateFormationDrones(1, m_FormationItems[i].NetDevice);
                }
            }
        }

        private void UpdateFormationItemsBackgroundWhenClickedBlankSpace()
        {
            // With the detail panel closed, a pending blank-space click is discarded.
            if (!m_FormationDetailPanel.gameObject.activeSelf)
            {
                m_ClickBlankSpace = false;
                return;
            }

            // 检查是否已选中过飞机列表，如果没选中则直接返回初始状态
            bool hasSelected = true;
            if (m_SortedLinkedPlanes == null || m_SortedLinkedPlanes.Length == 0 || m_SelectedFormationItem == null || m_SelectedFormationItem.NetDevice == null || m_SelectedFormationItem.NetDevice.ConncetState != ConncetState.Success)
            {
                hasSelected = false;
            }
            else
            {
                hasSelected = Array.FindIndex(m_SortedLinkedPlanes, linkedPlane => linkedPlane.SN == m_SelectedFormationItem.SN) >= 0;
            }

            // 检查：飞机列表的详细信息是否存在，且没有被选中
            bool clickOnOtherPlace = CheckClickOnOtherPlace();
            if (m_ClickBlankSpace || clickOnOtherPlace || !hasSelected)
            {
                UpdateFormationItemsAndDetailPanelArea(false, null);
                for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
                {
                    if (m_FormationItems[i].gameObject.activeSelf) // 未被选中的其它飞机
                    {
                        m_FormationItems[i].Selected = false;
                        OperateFormationDrones(0, m_FormationItems[i].NetDevice);
                    }
                }
            }
            // Consumes the blank-space click, so it acts once.
            if (m_ClickBlankSpace)
            {
                m_ClickBlankSpace = false;
            }
        }
        /// <summary>
        /// Item shown in the detail panel; set when the panel opens, cleared when it closes.
        /// </summary>
        private FormationItem m_SelectedFormationItem = null;

        #endregion

        #region 调整飞机列表放下空白处后需要调整飞机列表、飞机详细信息的界面显示
        /// <summary>
        /// Two fixed layouts: with the detail panel, the list loses 190 units on the right with
        /// tighter spacing and the panel moves to -195; without it, the list is full width with 80
        /// spacing and the panel moves to 195.
        /// </summary>
        private void UpdateFormationItemsAndDetailPanelArea(bool detailPanelActive, FormationItem formationItem)
        {
            RectTransform recTransform = m_FormationDetailPanel.transform as RectTransform;
            if (detailPanelActive)
            {
                m_FormationItemsPanel.offsetMin = new Vector2(200f, 235);
                m_FormationItemsPanel.offsetMax = new Vector2(-390, -235);
                m_FormationItemsGridLayoutGroup.spacing = new Vector2(32.5f, 80);
                // Reset so RefreshGridLayoutGroup in OnUpdate runs its refresh again for the new
                // spacing.
                m_UpdateTimes = 0;
                recTransform.anchoredPosition = new Vector2(-195f, -50);

                m_SelectedFormationItem = formationItem;
                // Selection is set before the panel is initialized with the current mode.
                m_FormationDetailPanel.Initialize(CurrentLocationMode, formationItem);
            }
            else
            {
                m_FormationItemsPanel.offsetMin = new Vector2(200f, 235);
                m_FormationItemsPanel.offsetMax = new Vector2(-200, -235);
                m_FormationItemsGridLayoutGroup.spacing = new Vector2(80, 80);
                m_UpdateTimes = 0;
                recTransform.anchoredPosition = new Vector2(195f, -50);

                m_SelectedFormationItem = null;
                m_FormationDetailPanel.Shutdown();
            }
        }

        /// <summary>
        /// 点击已知的GameObject时忽略检查，点击的仍可能是已知GameObject内部的子物体，即使被忽略检查，也要调整点击的GameObject,如果点击的GameObject的子物体不在调用端知道，同样要后续调整
        /// </summary>
        /// <returns>是否点击到了未知的区域</returns>
        private bool CheckClickOnOtherPlace()
        {
            // A pending blank-space click counts as a click elsewhere without reading input.
            if (m_ClickBlankSpace)
            {
                return true;
            }

            // Checks only on the frame the mouse goes down.
            if (!Input.GetKeyDown(KeyCode.Mouse0))
            {
                return false;
            }

            int clickedGameObjectHashCode = InputUtility.GetClickedGameObjectHashCode();

            // Clicks inside the detail panel, the plane ID panel or any active item with a device
            // keep the panel open; any other click counts as elsewhere.
            bool insideFormationDetailPanel = InputUtility.CheckClickedIsChildren(m_FormationDetailPanel.gameObject, clickedGameObjectHashCode);
            if (insideFormationDetailPanel)
            {
                return false;
            }

            bool insideModifyPlaneIdPanel = InputUtility.CheckClickedIsChildren(m_ModifyPlaneIdPanel.gameObject, clickedGameObjectHashCode);
            if (insideModifyPlaneIdPanel)
            {
                return false;
            }

            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (!m_FormationItems[i].gameObject.activeSelf || m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null)
                {
                    continue;
                }
                if (InputUtility.CheckClickedIsChildren(m_FormationItems[i].gameObject, clickedGameObjectHashCode))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the OPERATE command with the given status to one plane; devices without a TCP
        /// client are skipped.
        /// </summary>
        private void OperateFormationDrones(short status, NetDevice netDevice)
        {
            if (netDevice == null || netDevice.tcpClient == null)
            {
                return;
            }
            ushort planeId = netDevice.PlaneID;
            CommunicationMgr.TCP.SendMavlinkMsg(CommunicationMgr.MavLink.GetFormationCmd_OPERATE(status, planeId, planeId), netDevice, true);
        }
        #endregion
        #endregion

        #endregion
    }
}
