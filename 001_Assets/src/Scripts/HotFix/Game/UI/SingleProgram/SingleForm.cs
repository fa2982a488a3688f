/*
 * Runs the single-drone programming screen. OnInit wires the buttons and toggles once. OnOpen
 * subscribes to framework events and resets per-opening state, and OnClose undoes both. Each frame
 * OnUpdate polls the linked drone to refresh the telemetry, battery, WiFi, take-off progress and
 * flight-time displays. Block editing lives in the web form of the SingleProgramming passed as
 * userData: this form sends it FunctionReturnData messages and gets saved block JSON back through
 * UpdateBlockJsonDataEventArgs, which it writes under the user's folder together with a SkillInfo
 * list. Simulation and real flights are started and stopped by firing
 * RunningSingleButtonClickEventArgs with a ProgrammingStatus.
 */
using DG.Tweening;
using GameFramework.Event;
using MAVLink;
using System;
using System.Collections;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Application = UnityEngine.Application;
using Color = UnityEngine.Color;

namespace GameMain
{
    /// <summary>
    /// Derives from CustomForm and relies on its OnInit/OnOpen/OnUpdate/OnClose cycle. OnInit runs
    /// once per instance, while OnOpen and OnClose pair up on every opening, so every field that
    /// matters per session is reset in OnOpen or OnClose.
    /// </summary>
    public class SingleForm : CustomForm
    {
        #region 字段属性
        /// <summary>
        /// Owner of the web form and of the simulation/real-machine flags. OnOpen returns early if
        /// userData is not a SingleProgramming, and later handlers dereference it without checks,
        /// so they assume a successful open.
        /// </summary>
        private SingleProgramming m_SingleProgramming = null;

        /// <summary>
        /// Captured in OpenUIFormSuccess when a VideoForm opens and cleared when the video button
        /// closes it. Its visibility decides the right-panel width and the web form mode, and it
        /// receives the flight time each frame.
        /// </summary>
        private VideoForm m_VideoForm = null;
        /// <summary>
        /// Record for the work being edited. It is loaded in OnOpen by GetSkillInfo and rewritten
        /// on each save by OverWriteSkillInfosFile.
        /// </summary>
        private SkillInfo m_SkillInfo = default(SkillInfo);
        private string m_UserID = null;
        /// <summary>
        /// Replaced in OnOpen by the "LabProgramName" setting. It feeds the name label, the block
        /// JSON file name and the name stored in a new SkillInfo.
        /// </summary>
        private string m_ProgrammName = "单机编程自定义名称";
        /// <summary>
        /// True when the "OpenSkillForm" setting is on. The SkillInfo then comes from
        /// TempSkillInfo.json, its CreateTime is kept, and saving replaces the list entry with the
        /// same CreateTime instead of inserting a new one.
        /// </summary>
        private bool m_IsSkill = false;
        /// <summary>
        /// True until the first save of this opening. In non-skill mode it decides whether a save
        /// prepends a new entry to SingleSkillInfos.json or overwrites entry 0.
        /// </summary>
        private bool m_FirstSaveSkillInfos = true;
        /// <summary>
        /// Null outside skill mode, which makes GetSkillInfo build a fresh record instead of
        /// reading a file.
        /// </summary>
        private string m_SkillInfoPath = null;
        /// <summary>
        /// Name of the block JSON file inside the SingleProgram folder. It is generated in OnOpen,
        /// but OverWriteSkillInfosFile switches to the name stored in the SkillInfo when one
        /// exists, so later saves hit the same file.
        /// </summary>
        private string m_BlockJsonFileName = null;

        /// <summary>
        /// Right-panel insets. Both layouts keep a 700-unit left inset; the half-screen layout,
        /// used while the video form is shown, also pulls the right edge in by 480.
        /// </summary>
        private readonly Vector2 m_HalfScreenOffsetMin = new Vector2(700f, 0f);
        private readonly Vector2 m_HalfScreenOffsetMax = new Vector2(-480f, 0f);
        private readonly Vector2 m_FullScreenOffsetMin = new Vector2(700f, 0f);
        private readonly Vector2 m_FullScreenOffsetMax = new Vector2(0f, 0f);

        [SerializeField]
        private Button m_ReturnButton = null;

        /// <summary>
        /// When a save completes, ManualSaveBlockJsonData navigates to the menu only if this is
        /// true. The save timeout and RequireSaveBlockJsonData clear it.
        /// </summary>
        private bool m_ReturnConfirmed = false;
        /// <summary>
        /// Set by the return button so the next UpdateBlockJsonData event goes to
        /// RequireSaveBlockJsonData. That handler clears it, so only one event takes the return
        /// path.
        /// </summary>
        private bool m_ReturnAndSave = false;

        [SerializeField]
        private Text m_ProgrammingNameText = null;

        [SerializeField]
        private Text m_BlockNumberText = null;

        /// <summary>
        /// Last block count, never negative. Each save copies it into SkillInfo.BlockNumber.
        /// </summary>
        private int m_CurrentBlocksNumber = 0;

        [Header("飞机状态信息")]
        [SerializeField]
        private Text m_SpeedText = null;

        [SerializeField]
        private Text m_HeightText = null;

        [SerializeField]
        private Text m_FlyText = null;

        [Space(5f)]
        [SerializeField]
        private RectTransform m_RightPanelRect = null;

        [Header("飞机电量信息")]
        [SerializeField]
        private Image m_PowerBackground = null;

        [SerializeField]
        private Image m_PowerImage = null;

        [SerializeField]
        private Text m_PowerText = null;

        /// <summary>
        /// Battery fill colours: green at 50 and above, yellow from 30 to 49, red below 30.
        /// </summary>
        private Color m_GreenPowerColor = new Color(134f / 255f, 244f / 255f, 222f / 255f, 255f / 255f);
        private Color m_YellowPowerColor = new Color(255f / 255f, 198f / 255f, 60f / 255f, 255f / 255f);
        private Color m_RedPowerColor = new Color(245f / 255f, 85f / 255f, 85f / 255f, 255f / 255f);

        [Header("WiFi按钮")]
        [SerializeField]
        private Button m_WiFiButton = null;

        [SerializeField]
        private Sprite m_WiFiOnSprite = null;

        [SerializeField]
        private Sprite m_WiFiOffSprite = null;

        [Header("图传开关按钮")]
        [SerializeField]
        private Button m_VideoButton = null;

        [SerializeField]
        private Text m_OpenVideoButtonText = null;

        [SerializeField]
        private Text m_CloseVideoButtonText = null;

        [SerializeField]
        private Sprite m_OpenVideoSprite = null;

        [SerializeField]
        private Sprite m_CloseVideoSprite = null;

        /// <summary>
        /// Mirrors whether the video form was requested open. It drives the video button sprite,
        /// the label pair and the panel layout.
        /// </summary>
        private bool m_OpenVideoForm = false;

        [Header("保存积木按钮")]
        [SerializeField]
        private Button m_SaveButton = null;

        /// <summary>
        /// Timeout started by a save request. If the web page's data has not arrived after 3 s, it
        /// shows a failure tip and re-enables the buttons. ManualSaveBlockJsonData kills it when
        /// the data arrives.
        /// </summary>
        private Tween m_SaveTimeoutTween = null;

        [Header("显示/隐藏积木按钮")]
        [SerializeField]
        private Button m_ShowOrHideBlockButton = null;

        [SerializeField]
        private Sprite m_HideBlockSprite = null;

        [SerializeField]
        private Sprite m_ShowBlockSprite = null;

        /// <summary>
        /// True while the block area is hidden. It is passed to WebForm.DisableOrEnableWebForm
        /// together with the video state.
        /// </summary>
        private bool m_HideBlock = false;

        [Header("Python按钮")]
        [SerializeField]
        private Button m_PythonButton = null;

        [SerializeField]
        private UnvalidBlockPanel m_UnvalidBlockPanel = null;

        [Header("白天黑夜面板")]
        [SerializeField]
        private RectTransform m_DayNightPanel = null;

        [SerializeField]
        private Button m_DayNightButton = null;

        [SerializeField]
        private Toggle m_DayToggle = null;

        [SerializeField]
        private Toggle m_NightToggle = null;

        [SerializeField]
        private Toggle m_WireframeToggle = null;

        /// <summary>
        /// Found lazily with FindObjectOfType by the toggle handlers. OnClose clears it so the next
        /// opening searches the scene again.
        /// </summary>
        private SkyboxComponent m_SkyboxComponent = null;

        [Header("飞机桨叶锁桨")]
        [SerializeField]
        private Button m_LockButton = null;

        [SerializeField]
        private CustomSlider m_LockSlider = null;

        /// <summary>
        /// Armed by the lock button. RefreshLockSliderValues requests a tip while it is true, and
        /// only that tip's condition clears it.
        /// </summary>
        private bool m_LockedPaddle = false;

        [Header("仿真飞行按钮")]
        [SerializeField]
        private Button m_RunningButton = null;

        [SerializeField]
        private Sprite m_RunningSprite = null;

        [SerializeField]
        private Sprite m_StopSprite = null;

        /// <summary>
        /// Simulation play state. It also picks the running button sprite.
        /// </summary>
        private bool m_Playing = false;

        [Header("重置按钮")]
        [SerializeField]
        private Button m_ResetButton = null;

        [Header("实机飞行按钮")]
        [SerializeField]
        private Button m_TakeOffButton = null;

        [SerializeField]
        private Text m_TakeOffButtonText = null;

        [SerializeField]
        private Sprite m_TakeOffSprite = null;

        [SerializeField]
        private Sprite m_LandSprite = null;

        /// <summary>
        /// Recomputed every frame: false with no plane or with DroneStatus 0 or 2, true for every
        /// other status.
        /// </summary>
        private bool m_Flying = false;
        /// <summary>
        /// Flight-time pair. m_TempFlyingTime accumulates while flying and drops to 0 on landing.
        /// m_CurrentFlyingTime keeps the last value, so the video form still shows the previous
        /// flight's duration after landing.
        /// </summary>
        private float m_CurrentFlyingTime = 0f;
        private float m_TempFlyingTime = 0f;

        /// <summary>
        /// Set when the drone drops out mid-flight during a real-machine run. The next connection
        /// consumes it once to start WaitPilotReportStatus.
        /// </summary>
        private bool m_ShowLandTipsWhenReconnect = false;
        private Coroutine m_WaitPilotReportStatusCoroutine = null;

        [Header("起飞倒计时面板")]
        [SerializeField]
        private RectTransform m_TakeOffProgressPanel = null;

        [SerializeField]
        private Image m_TakeOffProgressImage = null;

        /// <summary>
        /// Long-press timing. The fill starts 0.2 s after pointer down and needs 1 more second, so
        /// a hold triggers after 1.2 s. After a release the panel stays up for at most 3 s.
        /// </summary>
        private readonly float m_DelaySeconds = 0.2f;
        private readonly float m_MaxPressSeconds = 1f;
        private readonly float m_MaxClickSeconds = 3f;
        /// <summary>
        /// default(DateTime) means not pressed or not released. The update loop uses that value as
        /// an "inactive" marker.
        /// </summary>
        private System.DateTime m_PressDateTime = default(System.DateTime);
        private System.DateTime m_ClickDateTime = default(System.DateTime);

        [Header("视角切换")]
        [SerializeField]
        private Button m_DefaultViewButton = null;

        [SerializeField]
        private Transform m_ViewButtonsPanel = null;

        [SerializeField]
        private Button m_RoamingViewButton = null;

        [SerializeField]
        private Button m_TrackingViewButton = null;

        [SerializeField]
        private Button m_FPVViewButton = null;

        [SerializeField]
        private Button m_TopViewButton = null;

        /// <summary>
        /// Slots 0 to 3 match the roaming, tracking, FPV and top buttons. The last slot holds the
        /// mode currently shown on the default button. SwapButtonText exchanges a slot with the
        /// last one, and InitViewButtonsPanel restores this order.
        /// </summary>
        private ViewMode[] m_ViewModes = new ViewMode[5]
        {
            ViewMode.Roaming,
            ViewMode.Tracking,
            ViewMode.FPVView,
            ViewMode.TopView,
            ViewMode.Default
        };

        /// <summary>
        /// Read from DroneMgr on every access, so the value follows reconnects.
        /// </summary>
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;
        
        /// <summary>
        /// Null while no drone is linked. Most per-frame code checks this before reading
        /// DroneStatus.
        /// </summary>
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        #endregion

        /// <summary>
        /// Listeners are attached here, once per form instance, not on every opening.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Each onClick/onValueChanged list is cleared before adding, so the handlers are
            // registered once. The take-off EventTrigger entries go through AddEventTriggerEvent
            // instead.
            ButtonsAndTogglesAddListener();
        }

        /// <summary>
        /// Order matters: the app mode and event subscriptions come first, then per-session state
        /// and UI resets. The SkillInfo is loaded before the block counter is set from it, and the
        /// day skybox is applied last.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_SingleProgramming = userData as SingleProgramming;
            // Everything after this assumes a valid SingleProgramming, so a bad userData leaves
            // the form open but without subscriptions or resets.
            if(m_SingleProgramming == null)
            {
                Log.Warning("ProgrammingGame is invalid when open SingleForm.");
                return;
            }

            //进入单机编程路径刷新机器人状态
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Program);

            // Each Subscribe here has a matching Unsubscribe in OnClose. Subscribing without that
            // pairing would run the handlers twice per event.
            GameEntry.Event.Subscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);
            GameEntry.Event.Subscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);

            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OpenUIFormSuccess);

            GameEntry.Event.Subscribe(AllCommandClearEventArgs.EventId, OnAllCommandClear);

            GameEntry.Event.Subscribe(ModifiedBlocksEventArgs.EventId, OnModifiedBlocksNumber);
            GameEntry.Event.Subscribe(UpdateBlockJsonDataEventArgs.EventId, OnUpdateBlockJsonData);

            // The instance is reused across openings, so the return flags, flight timers and
            // reconnect tip flag from the last session are cleared.
            m_ReturnConfirmed = m_ReturnAndSave = false;
            m_CurrentFlyingTime = m_TempFlyingTime = 0f;
            m_ShowLandTipsWhenReconnect = false;

            UpdateVideoButtonAndText(false);
            UpdateHideOrShowBlockButtonAndText(false);

            m_FirstSaveSkillInfos = true;
            m_SaveTimeoutTween = null;
            // Re-enables both buttons in case the last session closed while a save had them
            // disabled.
            m_ReturnButton.interactable = m_SaveButton.interactable = true;

            m_ProgrammName = GameEntry.Setting.GetString("LabProgramName");
            UpdateProgrammingName();

            m_TakeOffProgressPanel.gameObject.SetActive(false);

            int blocksCount = 0;
            // For a program name "Demo" this gives "Demo-0@" followed by the yyyyMMdd_HHmmssfff
            // timestamp and ".json". The count part is always 0 here.
            m_BlockJsonFileName = $"{m_ProgrammName}-{blocksCount}@{DateTime.Now:yyyyMMdd_HHmmssfff}.json";

            m_IsSkill = GameEntry.Setting.GetBool("OpenSkillForm", false);
            m_UserID = GameEntry.Setting.GetString("UserId", "NullValue");
            // Per-user folder under persistentDataPath. If the "UserId" setting is missing, the
            // default "NullValue" becomes the folder name.
            string folderPath = $"{Application.persistentDataPath}/{m_UserID}";
            m_SkillInfoPath = m_IsSkill ? $"{folderPath}/TempSkillInfo.json" : null;
            // Outside skill mode the path is null, so this builds a new SkillInfo named after the
            // current program name.
            m_SkillInfo = GetSkillInfo(m_SkillInfoPath);

            m_UnvalidBlockPanel.Initialize();
            // Removed again in OnClose before Shutdown, so repeated openings do not stack this
            // handler.
            m_UnvalidBlockPanel.OnCloseUnvalidBlockPanelEvent += OnCloseUnvalidBlockPanelEvent;

            InitDayNightPanel();
            InitViewButtonsPanel();

            m_LockedPaddle = false;
            // The slider stays hidden until the lock button is pressed. It starts at 0.14, the
            // lower bound that RefreshLockSliderValues clamps to.
            m_LockSlider.gameObject.SetActive(false);
            m_LockSlider.value = 0.14f;

            // A loaded work starts with its saved block count. A new program starts at 0 until a
            // ModifiedBlocksEventArgs arrives.
            int currentBlocksNumber = m_IsSkill ? m_SkillInfo.BlockNumber : 0;
            UpdateBlockNumberText(currentBlocksNumber);

            //每次进入单机编程默认显示“白天”
            OnDayToggleValueChanged(true);
        }

        /// <summary>
        /// The steps are independent per-frame refreshes. UpdateTakeOffButtonSpriteByDroneStatus
        /// sets m_Flying before UpdateVideoFormFlightTime reads it, so the flight timer uses this
        /// frame's drone status.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            UpdatePilotSpeedHeightAndFlyStatus();
            UpdatePowerImageSprite();
            UpdateDayNightPanel();
            UpdateViewButtonsPanel();
            UpdateWiFiButtonSprite();
            RefreshLockSliderValues();
            UpdateTakeOffProgressWhenPressTakeOffButton();
            UpdateTakeOffButtonSpriteByDroneStatus();
            UpdateVideoFormFlightTime(elapseSeconds);

            m_UnvalidBlockPanel.OnUpdate(elapseSeconds);

            // Reset is usable with no drone or with DroneStatus 0 or 2. For every other status it
            // is disabled.
            m_ResetButton.interactable = LinkedPlane == null || LinkedPlane.DroneStatus == 0 || LinkedPlane.DroneStatus == 2;
        }

        /// <summary>
        /// Unsubscribes and leaves Program app mode, then stops the pending coroutine and tween so
        /// neither fires on a closed form. Last, it drops the references gathered during the
        /// session.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);
            GameEntry.Event.Unsubscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);

            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OpenUIFormSuccess);

            GameEntry.Event.Unsubscribe(AllCommandClearEventArgs.EventId, OnAllCommandClear);

            GameEntry.Event.Unsubscribe(ModifiedBlocksEventArgs.EventId, OnModifiedBlocksNumber);
            GameEntry.Event.Unsubscribe(UpdateBlockJsonDataEventArgs.EventId, OnUpdateBlockJsonData);

            //离开单机编程路径刷新机器人状态
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);

            //关闭“无人机断开连接后，检测是否回到安全位置”的协程
            if(m_WaitPilotReportStatusCoroutine != null)
            {
                // Stops the reconnect watcher so it cannot show a landing tip after the form is
                // gone.
                StopCoroutine(m_WaitPilotReportStatusCoroutine);
            }
            m_WaitPilotReportStatusCoroutine = null;

            // Killing the save timeout prevents its failure tip and button re-enabling from
            // running after close.
            m_SaveTimeoutTween?.Kill();
            m_SaveTimeoutTween = null;

            m_FirstSaveSkillInfos = true;

            m_UnvalidBlockPanel.OnCloseUnvalidBlockPanelEvent -= OnCloseUnvalidBlockPanelEvent;
            m_UnvalidBlockPanel.Shutdown();

            m_SkyboxComponent = null;

            // Clearing the record, path and user id forces OnOpen to rebuild them from settings
            // next time.
            m_SkillInfo = default(SkillInfo);
            m_SkillInfoPath = m_UserID = null;

            m_SingleProgramming = null;
            m_VideoForm = null;
        }

        #region 回调函数

        /// <summary>
        /// Does nothing unless a mid-flight disconnect armed m_ShowLandTipsWhenReconnect. The flag
        /// is cleared first, so a run of reconnect events starts the watcher only once.
        /// </summary>
        private void OnConnectedDevice(object sender, GameEventArgs e)
        {
            if(!m_ShowLandTipsWhenReconnect) return;

            m_ShowLandTipsWhenReconnect = false;

            if(m_WaitPilotReportStatusCoroutine != null)
            {
                StopCoroutine(m_WaitPilotReportStatusCoroutine);
            }

            // Restarting replaces any watcher still waiting from an earlier reconnect.
            m_WaitPilotReportStatusCoroutine = StartCoroutine(WaitPilotReportStatus());
        }

        /// <summary>
        /// Polls every end of frame until the reconnected drone's report holds a non-zero firmware
        /// version, battery volume or temperature, and quits if the plane or its device disappears.
        /// It then shows a warning tip only if the drone is still not in status 0, 2 or 4. The
        /// tip's condition closes it once that changes or the plane is gone.
        /// </summary>
        private IEnumerator WaitPilotReportStatus()
        {
            if(LinkedPlane == null || LinkedPlane.NetDevice == null) yield break;
            var waitForEndOfFrame = new WaitForEndOfFrame();

            mavlink_report_stats_t t207 = LinkedPlane.NetDevice.t207;
            // An all-zero report means no stats have arrived yet after the reconnect, so the
            // status is not trusted until then.
            while(t207.firmware_version == 0 && t207.battery_volumn == 0 && t207.temperature == 0)
            {
                yield return waitForEndOfFrame;
                if(LinkedPlane == null || LinkedPlane.NetDevice == null) yield break;
                t207 = LinkedPlane.NetDevice.t207;
            }

            //检查飞机是否处于（待机/锁定）或（起飞模式）
            if(LinkedPlane.DroneStatus == 0 || LinkedPlane.DroneStatus == 2 || LinkedPlane.DroneStatus == 4) yield break;

            string tipsContent = GameEntry.Localization.GetString("30239");
            // The lambda is the tip's close condition, evaluated against the live LinkedPlane
            // rather than the state captured here.
            GameEntry.ShowMessageMgr.ShowTip(tipsContent, () => LinkedPlane == null || LinkedPlane.DroneStatus == 0 || LinkedPlane.DroneStatus == 2 || LinkedPlane.DroneStatus == 4,
                TipItem.TipsLevel.Warning);
        }

        /// <summary>
        /// Always cancels a pending reconnect watcher. If the real-machine program was running and
        /// the departing device was not in status 0, 2 or 4, it arms the reconnect tip and runs the
        /// same stop and reset as the reset button.
        /// </summary>
        private void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            // Uses the status carried by the event's NetDevice, because the linked plane may
            // already be gone when this runs.
            NetDevice netDevice = (e as DisConnectedDeviceEventArgs).NetDevice;

            if(m_WaitPilotReportStatusCoroutine != null)
            {
                StopCoroutine(m_WaitPilotReportStatusCoroutine);
            }
            m_WaitPilotReportStatusCoroutine = null;

            if(m_SingleProgramming.IsRunRealMachine && netDevice.DroneStatus != 0 && netDevice.DroneStatus != 2 && netDevice.DroneStatus != 4)
            {
                m_ShowLandTipsWhenReconnect = true;
                OnResetButtonClickEvent();
            }
        }

        /// <summary>
        /// Fires for every UI form that opens. Only a VideoForm is kept, which is how m_VideoForm
        /// gets set after OnVideoButtonClickEvent requests it.
        /// </summary>
        private void OpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs eventArgs = e as OpenUIFormSuccessEventArgs;

            if(eventArgs.UIForm.Logic is VideoForm)
            {
                m_VideoForm = eventArgs.UIForm.Logic as VideoForm;
            }
        }

        /// <summary>
        /// When the invalid-block panel closes, the block area is shown again. The web form is then
        /// re-enabled according to whether the video form is actually visible.
        /// </summary>
        private void OnCloseUnvalidBlockPanelEvent()
        {
            UpdateHideOrShowBlockButtonAndText(false);

            // UnityEngine.Object's bool conversion treats a destroyed form as false, so a stale
            // reference counts as closed.
            bool openedVideoForm = m_VideoForm && m_VideoForm.Visible;
            m_SingleProgramming.WebForm.DisableOrEnableWebForm(m_HideBlock, openedVideoForm);
        }

        /// <summary>
        /// When all commands have finished, both run buttons are re-enabled, the running sprite
        /// returns to stopped, and Standby is broadcast.
        /// </summary>
        private void OnAllCommandClear(object sender, GameEventArgs e)
        {
            m_RunningButton.interactable = m_TakeOffButton.interactable = true;
            UpdateRunningButtonSprite(false);
            FireRunningSingleButtonClickEventArgs(ProgrammingStatus.Standby);
        }

        private void OnModifiedBlocksNumber(object sender, GameEventArgs e)
        {
            var eventArgs = e as ModifiedBlocksEventArgs;
            UpdateBlockNumberText(eventArgs.BlocksNumber);
        }

        /// <summary>
        /// The web page answers both save requests (from the save button and from the return
        /// button) with this event. m_ReturnAndSave routes it, and clearing it keeps later manual
        /// saves off the return path.
        /// </summary>
        private void OnUpdateBlockJsonData(object sender, GameEventArgs e)
        {
            var eventArgs = e as UpdateBlockJsonDataEventArgs;

            if(m_ReturnAndSave)
            {
                m_ReturnAndSave = false;
                RequireSaveBlockJsonData(eventArgs);
            }
            else
            {
                ManualSaveBlockJsonData(eventArgs);
            }
        }

        /// <summary>
        /// If the blocks were changed, the web form is disabled and a mode-3 dialog opens. Confirm
        /// saves and then leaves, cancel leaves without saving, and close stays. Unchanged blocks
        /// go straight to the menu. Navigation happens only when the current procedure is a
        /// ProcedureMain.
        /// </summary>
        private void RequireSaveBlockJsonData(UpdateBlockJsonDataEventArgs ne)
        {
            if(ne.Modified)
            {
                // The return button set this true. It is cleared here so that leaving waits for
                // the user's choice.
                m_ReturnConfirmed = false;
                m_SingleProgramming.WebForm.DisableOrEnableWebForm(true, false);

                var dialogParams = new DialogParams()
                {
                    Mode = 3,
                    Title = null,
                    Message = GameEntry.Localization.GetString("90044"),
                    ConfirmText = GameEntry.Localization.GetString("30222"),
                    OnClickConfirm = delegate
                    {
                        // Confirm sets the flag and sends a fresh save request. m_ReturnAndSave is
                        // already false, so the reply goes to ManualSaveBlockJsonData, whose
                        // delayed callback sees the flag and navigates.
                        m_ReturnConfirmed = true;
                        m_SingleProgramming.WebForm.DisableOrEnableWebForm(false, false);
                        OnSaveButtonClickEvent();
                    },
                    CancelText = GameEntry.Localization.GetString("90045"),
                    OnClickCancel = delegate
                    {
                        // Cancel leaves without writing anything. The web page was already told to
                        // drop its cache when return was pressed.
                        if(GameEntry.Procedure.CurrentProcedure != null)
                        {
                            if(GameEntry.Procedure.CurrentProcedure is ProcedureMain procedure)
                            {
                                procedure.GotoMenu();
                            }
                        }
                    },
                    OnClickClose = delegate
                    {
                        m_SingleProgramming.WebForm.DisableOrEnableWebForm(false, false);
                    }
                };
                GameEntry.UI.OpenDialog(dialogParams);
            }
            else
            {
                if(GameEntry.Procedure.CurrentProcedure != null)
                {
                    if(GameEntry.Procedure.CurrentProcedure is ProcedureMain procedure)
                    {
                        procedure.GotoMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the block JSON and the SkillInfo list, then marks the first save done so the next
        /// non-skill save overwrites instead of inserting. It kills the failure timeout, shows a
        /// 2.5 s tip, and after 2 s re-enables the buttons and leaves for the menu if a return was
        /// confirmed.
        /// </summary>
        private void ManualSaveBlockJsonData(UpdateBlockJsonDataEventArgs ne)
        {
            OverWriteSkillInfosFile(ne.BlockJsonData);
            m_FirstSaveSkillInfos = false;

            // The data arrived, so the pending 3 s timeout must not report a failure.
            m_SaveTimeoutTween?.Kill();
            m_SaveTimeoutTween = null;

            var beginTime = System.DateTime.Now;
            // The tip closes itself once its condition returns true, 2.5 s after it was shown.
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("30229"), () => (DateTime.Now - beginTime).TotalSeconds >= 2.5d,
                TipItem.TipsLevel.Warning);

            DOTweenUtility.SingleDOTweenTo(2f, () =>
            {
                m_ReturnButton.interactable = m_SaveButton.interactable = true;
                // This is the point where a confirmed return actually leaves, after the files are
                // written and the 2 s delay. m_ReturnConfirmed is then cleared whether or not it
                // navigated.
                if(m_ReturnConfirmed && GameEntry.Procedure.CurrentProcedure != null)
                {
                    if(GameEntry.Procedure.CurrentProcedure is ProcedureMain procedure)
                    {
                        procedure.GotoMenu();
                    }
                }
                m_ReturnConfirmed = false;
            });
        }

        #endregion

        /// <summary>
        /// RemoveAllListeners before each AddListener lets this run again without duplicating
        /// handlers.
        /// </summary>
        private void ButtonsAndTogglesAddListener()
        {
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_WiFiButton.onClick.RemoveAllListeners();
            m_WiFiButton.onClick.AddListener(OnWiFiButtonClickEvent);

            m_VideoButton.onClick.RemoveAllListeners();
            m_VideoButton.onClick.AddListener(OnVideoButtonClickEvent);

            m_SaveButton.onClick.RemoveAllListeners();
            m_SaveButton.onClick.AddListener(OnSaveButtonClickEvent);

            m_ShowOrHideBlockButton.onClick.RemoveAllListeners();
            m_ShowOrHideBlockButton.onClick.AddListener(OnShowOrHideBlockButtonClickEvent);

            m_PythonButton.onClick.RemoveAllListeners();
            m_PythonButton.onClick.AddListener(OnPythonButtonClickEvent);

            m_DayNightButton.onClick.RemoveAllListeners();
            m_DayNightButton.onClick.AddListener(OnDayNightButtonClickEvent);

            m_DayToggle.onValueChanged.RemoveAllListeners();
            m_DayToggle.onValueChanged.AddListener(OnDayToggleValueChanged);

            m_NightToggle.onValueChanged.RemoveAllListeners();
            m_NightToggle.onValueChanged.AddListener(OnNightToggleValueChanged);

            m_WireframeToggle.onValueChanged.RemoveAllListeners();
            m_WireframeToggle.onValueChanged.AddListener(OnWireframeToggleValueChanged);

            m_LockButton.onClick.RemoveAllListeners();
            m_LockButton.onClick.AddListener(OnLockButtonClickEvent);

            m_RunningButton.onClick.RemoveAllListeners();
            m_RunningButton.onClick.AddListener(OnRunningButtonClickEvent);

            m_ResetButton.onClick.RemoveAllListeners();
            m_ResetButton.onClick.AddListener(OnResetButtonClickEvent);

            // Take-off uses pointer down, up and deselect events instead of onClick, because it is
            // a press-and-hold control handled in UpdateTakeOffProgressWhenPressTakeOffButton.
            m_TakeOffButton.AddEventTriggerEvent(EventTriggerType.PointerDown, OnTakeOffButtonPointerDown);
            m_TakeOffButton.AddEventTriggerEvent(EventTriggerType.PointerUp, OnTakeOffButtonPointerUp);
            m_TakeOffButton.AddEventTriggerEvent(EventTriggerType.Deselect, OnTakeOffButtonPointerDeselect);

            m_RoamingViewButton.onClick.RemoveAllListeners();
            m_RoamingViewButton.onClick.AddListener(OnRoamViewButtonClickEvent);
            m_TrackingViewButton.onClick.RemoveAllListeners();
            m_TrackingViewButton.onClick.AddListener(OnTrackingViewButtonClickEvent);
            m_FPVViewButton.onClick.RemoveAllListeners();
            m_FPVViewButton.onClick.AddListener(OnFPVViewButtonClickEvent);
            m_TopViewButton.onClick.RemoveAllListeners();
            m_TopViewButton.onClick.AddListener(OnTopViewButtonClickEvent);
            m_DefaultViewButton.onClick.RemoveAllListeners();
            m_DefaultViewButton.onClick.AddListener(OnDefaultViewButtonClickEvent);
        }

        /// <summary>
        /// Besides closing the day-night panel, this resets the running button and re-enables both
        /// run buttons, so each opening starts from the stopped state.
        /// </summary>
        private void InitDayNightPanel()
        {
            ShowOrHideDayNightPanel(false);

            // Setting isOn runs the toggle listeners only when the value changes. OnOpen therefore
            // also calls OnDayToggleValueChanged(true) directly, so the day skybox applies even if
            // the toggle was already on.
            m_DayToggle.isOn = true;
            m_NightToggle.isOn = m_WireframeToggle.isOn = false;

            UpdateRunningButtonSprite(false);
            m_RunningButton.interactable = m_TakeOffButton.interactable = true;
        }

        /// <summary>
        /// Restores the slot order and all five localized labels, undoing any swaps made by
        /// SwapButtonText. The panel is hidden first.
        /// </summary>
        private void InitViewButtonsPanel()
        {
            ShowOrHideViewButtonsPanel(false);

            // The slots must match the button order used by the click handlers: indices 0 to 3 for
            // the four mode buttons and 4 for the default button.
            m_ViewModes[0] = ViewMode.Roaming;
            m_ViewModes[1] = ViewMode.Tracking;
            m_ViewModes[2] = ViewMode.FPVView;
            m_ViewModes[3] = ViewMode.TopView;
            m_ViewModes[4] = ViewMode.Default;

            m_RoamingViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30214");
            m_TrackingViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30215");
            m_FPVViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30216");
            m_TopViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30217");
            m_DefaultViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30213");
        }

        /// <summary>
        /// Return is refused with a 2.5 s warning while the drone is in any status other than 0, 2
        /// or 4. Otherwise it asks the web page to save with value "1" and arms both return flags.
        /// The reply arrives as UpdateBlockJsonData and goes through RequireSaveBlockJsonData.
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            //检查无人机是否在飞行状态，提示“无人机处于飞行状态，请先降落”
            if(LinkedPlane != null && LinkedPlane.DroneStatus != 0 && LinkedPlane.DroneStatus != 2 && LinkedPlane.DroneStatus != 4)
            {
                var beginTime = System.DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90025"), () => (DateTime.Now - beginTime).TotalSeconds >= 2.5d,
                    TipItem.TipsLevel.Warning);

                return;
            }

            //发送消息，通知积木页面可以删除自己报存的内容，供返回主页面使用
            FunctionReturnData data = new FunctionReturnData
            {
                FuncType = 1005,// 返回保存消息
                FuncReturnValue = "1"//删除积木缓存
            };
            ProgrammingUtility.SendWebMessage(data);

            // Both flags are set together. RequireSaveBlockJsonData may clear m_ReturnConfirmed
            // again if the blocks changed and a dialog is needed.
            m_ReturnConfirmed = m_ReturnAndSave = true;
        }

        private void OnWiFiButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        /// <summary>
        /// Flips the requested state and updates the web form first, then opens or closes the video
        /// form. OpenUIFormSuccess fills in m_VideoForm once the form is open.
        /// </summary>
        private void OnVideoButtonClickEvent()
        {
            UpdateVideoButtonAndText(!m_OpenVideoForm);

            m_SingleProgramming.WebForm.DisableOrEnableWebForm(m_HideBlock, m_OpenVideoForm);

            if(m_OpenVideoForm)
            {
                //打开图传页面
                GameEntry.UI.OpenUIForm(UIFormId.VideoForm, m_SingleProgramming.WebForm);
            }
            else
            {
                //关闭图传页面
                if(m_VideoForm)
                {
                    m_VideoForm.Close(true, 0.3f);
                }
                // Cleared even if the form was already gone, so m_VideoForm is null while the
                // video is off.
                m_VideoForm = null;
            }
        }

        /// <summary>
        /// Sets the state flag, the button sprite, which of the two labels is active, and the
        /// right-panel insets from one bool, so these always agree.
        /// </summary>
        private void UpdateVideoButtonAndText(bool openVideoForm)
        {
            m_OpenVideoForm = openVideoForm;

            m_VideoButton.image.overrideSprite = openVideoForm ? m_CloseVideoSprite : m_OpenVideoSprite;

            m_OpenVideoButtonText.gameObject.SetActive(!m_OpenVideoForm);
            m_CloseVideoButtonText.gameObject.SetActive(m_OpenVideoForm);

            m_RightPanelRect.offsetMin = m_OpenVideoForm ? m_HalfScreenOffsetMin : m_FullScreenOffsetMin;
            m_RightPanelRect.offsetMax = m_OpenVideoForm ? m_HalfScreenOffsetMax : m_FullScreenOffsetMax;
        }

        /// <summary>
        /// Asks the web page to save with value "0", shows a 2.5 s tip and disables return and save
        /// until an outcome. If no block data arrives within 3 s, the timeout shows a failure tip,
        /// re-enables the buttons and cancels a pending return.
        /// </summary>
        private void OnSaveButtonClickEvent()
        {
            //发送消息，通知积木页面自行保存
            FunctionReturnData data = new FunctionReturnData
            {
                FuncType = 1005,// 返回保存消息
                FuncReturnValue = "0"
            };
            ProgrammingUtility.SendWebMessage(data);

            var beginTime = System.DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("30228"), () => (DateTime.Now - beginTime).TotalSeconds >= 2.5d,
                TipItem.TipsLevel.Warning);

            m_ReturnButton.interactable = m_SaveButton.interactable = false;

            // Kills any earlier timeout so that two failure timers never run at once.
            m_SaveTimeoutTween?.Kill();

            m_SaveTimeoutTween = DOTweenUtility.SingleDOTweenTo(3f, () =>
            {
                var failedTime = System.DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("30237"), () => (DateTime.Now - failedTime).TotalSeconds >= 2.5d,
                    TipItem.TipsLevel.Warning);

                m_ReturnButton.interactable = m_SaveButton.interactable = true;

                m_ReturnConfirmed = false;
            });
        }

        /// <summary>
        /// Reads the record from the JSON file when a path is given and the file exists. Otherwise
        /// it builds a new one with the linked plane's SN (null without a plane) and the program
        /// name cut to 12 characters, so a 15-character name keeps its first 12.
        /// </summary>
        private SkillInfo GetSkillInfo(string filePath)
        {
            SkillInfo skillInfo;

            string snCode = LinkedPlane?.SN;

            if(!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                skillInfo = JsonMapper.ToObject<SkillInfo>(File.ReadAllText(filePath, Encoding.UTF8));
            }
            else
            {
                string programmingName = m_ProgrammName.Length <= 12 ? m_ProgrammName : m_ProgrammName.Substring(0, 12);
                long uploadTime = 0l;
                long createTime = 0l;
                skillInfo = new SkillInfo(snCode, 0, null, 0, 0, programmingName, uploadTime, createTime, 1, false, 0);
            }

            return skillInfo;
        }

        /// <summary>
        /// Refreshes the record's metadata, writes the block JSON to its own file under
        /// SingleProgram/, and merges the record into SingleSkillInfos.json. BlockJsonData is
        /// nulled, so the list holds metadata only and the blocks live in the separate file.
        /// </summary>
        private void OverWriteSkillInfosFile(string blockJsonData)
        {
            m_SkillInfo.SNCode = LinkedPlane == null || LinkedPlane.NetDevice == null ? null : LinkedPlane.SN;
            m_SkillInfo.BlockNumber = m_CurrentBlocksNumber;
            m_SkillInfo.UploadTime = 1672531200000L; //2023.01.01 00:00:000
            // In skill mode the loaded CreateTime is kept, because it is the key used below to
            // find the entry to replace. New programs get the current time in milliseconds on
            // every save.
            m_SkillInfo.CreateTime = m_IsSkill ? m_SkillInfo.CreateTime : (long)DateTimeUtility.GetMillisecond(DateTime.Now);
            m_SkillInfo.ProgramSkillLevel = 0;
            m_SkillInfo.SpecialSkillLevel = 0;
            m_SkillInfo.MachineType = 1;
            m_SkillInfo.BlockJsonData = null;
            m_SkillInfo.Synchronized = false;
            m_SkillInfo.LocationMode = 0;

            var folderPath = $"{Application.persistentDataPath}/{m_UserID}/SingleProgram/";
            if(!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // The first save stores the generated file name in the record. A loaded or
            // already-saved record supplies its name back, so each save overwrites one file
            // instead of creating new ones.
            if(string.IsNullOrEmpty(m_SkillInfo.BlockJsonFileName))
            {
                m_SkillInfo.BlockJsonFileName = m_BlockJsonFileName;
            }
            else
            {
                m_BlockJsonFileName = m_SkillInfo.BlockJsonFileName;
            }
            // UTF8Encoding(false) writes the text without a byte-order mark.
            File.WriteAllText($"{folderPath}/{m_BlockJsonFileName}", blockJsonData, new UTF8Encoding(false));

            var skillInfo = m_SkillInfo;
            var skillInfoPath = $"{Application.persistentDataPath}/{m_UserID}/SingleSkillInfos.json";
            SkillInfo[] skillInfos;
            string jsonSkillInfos;
            // Merge rules. A missing file, or an empty or null list, becomes a one-entry list.
            // Skill mode replaces the entry with a matching CreateTime and sorts newest first.
            // Otherwise the first save of the session prepends, and later saves overwrite index 0.
            // For example, a 3-entry list becomes 4 entries on the first save and stays at 4
            // afterwards.
            if(File.Exists(skillInfoPath))
            {
                skillInfos = JsonMapper.ToObject<SkillInfo[]>(File.ReadAllText(skillInfoPath, Encoding.UTF8));
                if(skillInfos == null || skillInfos.Length == 0)
                {
                    skillInfo = m_SkillInfo;
                    skillInfos = new SkillInfo[1] { skillInfo };
                }
                else
                {
                    var oldSkillInfos = skillInfos;
                    var length = oldSkillInfos.Length;
                    if(m_IsSkill)
                    {
                        // Entries are matched only by CreateTime, so two works sharing a timestamp
                        // would match the first one found.
                        var matchIndex = Array.FindIndex(oldSkillInfos, skill => skill.CreateTime == skillInfo.CreateTime);
                        if(matchIndex >= 0 && matchIndex < length)
                        {
                            oldSkillInfos[matchIndex] = skillInfo;
                            // Sorts by CreateTime in descending order, so the newest work comes
                            // first.
                            Array.Sort(oldSkillInfos, (s1, s2) => s2.CreateTime.CompareTo(s1.CreateTime));
                            skillInfos = oldSkillInfos;
                            Debug.Log($"修改我的作品积木Json数据成功! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                        else
                        {
                            // With no match, the error is logged and the list read from disk is
                            // written back unchanged.
                            Debug.LogError($"找不到相同数据, 修改我的作品积木Json数据失败! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                    }
                    else
                    {
                        if(m_FirstSaveSkillInfos)
                        {
                            skillInfo = m_SkillInfo;
                            var array = new SkillInfo[length + 1];
                            array[0] = skillInfo;
                            Array.Copy(oldSkillInfos, 0, array, 1, length);
                            skillInfos = array;
                            Debug.Log($"添加单机编程积木Json数据! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                        else
                        {
                            // This relies on the entry prepended by this session's first save
                            // still being at index 0.
                            skillInfos[0] = skillInfo;
                            Debug.Log($"修改单机编程积木Json数据! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                    }
                }
            }
            else
            {
                skillInfo = m_SkillInfo;
                skillInfos = new SkillInfo[1] { skillInfo };
            }
            // The whole list is serialized and rewritten on every save.
            jsonSkillInfos = JsonMapper.ToJson(skillInfos);
            File.WriteAllText(skillInfoPath, jsonSkillInfos, new UTF8Encoding(false));
        }

        /// <summary>
        /// Sends message type 1008 with no return value to the web page.
        /// </summary>
        private void OnPythonButtonClickEvent()
        {
            FunctionReturnData data = new FunctionReturnData
            {
                FuncType = 1008,//python编程
            };
            ProgrammingUtility.SendWebMessage(data);
        }

        /// <summary>
        /// Toggles the block area. The right-panel insets come from whether the video form is
        /// actually visible, not from m_OpenVideoForm, and the same visibility goes to the web
        /// form.
        /// </summary>
        private void OnShowOrHideBlockButtonClickEvent()
        {
            UpdateHideOrShowBlockButtonAndText(!m_HideBlock);

            Vector2 offsetMin, offsetMax;
            bool openedVideoForm = m_VideoForm && m_VideoForm.Visible;
            if(openedVideoForm)
            {
                offsetMin = m_HalfScreenOffsetMin;
                offsetMax = m_HalfScreenOffsetMax;
            }
            else
            {
                offsetMin = m_FullScreenOffsetMin;
                offsetMax = m_FullScreenOffsetMax;
            }
            m_RightPanelRect.offsetMin = offsetMin;
            m_RightPanelRect.offsetMax = offsetMax;

            m_SingleProgramming.WebForm.DisableOrEnableWebForm(m_HideBlock, openedVideoForm);
        }

        /// <summary>
        /// Public so other code can set the hidden state. It sets only the flag, the sprite and the
        /// label; panel layout and the web form are left to the caller.
        /// </summary>
        public void UpdateHideOrShowBlockButtonAndText(bool hideBlock)
        {
            m_HideBlock = hideBlock;

            // The button shows the action available next: the "show" sprite while hidden and the
            // "hide" sprite while visible.
            m_ShowOrHideBlockButton.image.overrideSprite = m_HideBlock ? m_ShowBlockSprite : m_HideBlockSprite;
            m_ShowOrHideBlockButton.GetComponentInChildren<Text>().text = m_HideBlock ? GameEntry.Localization.GetString("30232") : GameEntry.Localization.GetString("30223");
        }

        private void UpdateProgrammingName()
        {
            // Names longer than 4 characters are cut to 4 plus "...". For example, "Flight01"
            // shows as "Flig...".
            string showText = m_ProgrammName.Length > 4 ? $"{m_ProgrammName.Substring(0, 4)}..." : m_ProgrammName;
            m_ProgrammingNameText.text = showText;
        }

        private void UpdateBlockNumberText(int blockNumber)
        {
            // Negative counts from an event display and save as 0.
            blockNumber = Mathf.Clamp(blockNumber, 0, int.MaxValue);

            m_CurrentBlocksNumber = blockNumber;
            m_BlockNumberText.text = string.Format("{0}", blockNumber);
        }

        private void OnDayNightButtonClickEvent()
        {
            // Toggles the panel based on its own active state.
            ShowOrHideDayNightPanel(!m_DayNightPanel.gameObject.activeSelf);
        }

        private void ShowOrHideDayNightPanel(bool active)
        {
            m_DayNightPanel.gameObject.SetActive(active);
        }

        /// <summary>
        /// Acts only on the toggle being turned on, so the day/night pair acts as a radio choice.
        /// Passing false to SwitchToDayOrNight selects day and true selects night. Nothing happens
        /// if no SkyboxComponent exists in the scene.
        /// </summary>
        private void OnDayToggleValueChanged(bool isOn)
        {
            if(!isOn) return;

            if(!m_SkyboxComponent) m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            if(m_SkyboxComponent)
            {
                m_SkyboxComponent.SwitchToDayOrNight(false);
            }
        }

        private void OnNightToggleValueChanged(bool isOn)
        {
            if(!isOn) return;

            if(!m_SkyboxComponent) m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            if(m_SkyboxComponent)
            {
                m_SkyboxComponent.SwitchToDayOrNight(true);
            }
        }

        /// <summary>
        /// Unlike day and night, the grid follows both states of its toggle.
        /// </summary>
        private void OnWireframeToggleValueChanged(bool isOn)
        {
            if(!m_SkyboxComponent) m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            if(m_SkyboxComponent)
            {
                m_SkyboxComponent.ShowOrHideGrid(isOn);
            }
        }

        /// <summary>
        /// Only arms the lock. The lock command is sent by RefreshLockSliderValues when the slider
        /// is dragged to its end and released.
        /// </summary>
        protected void OnLockButtonClickEvent()
        {
            m_LockedPaddle = true;
            m_LockSlider.gameObject.SetActive(true);
        }

        /// <summary>
        /// With no plane, all three labels are cleared. Otherwise each velocity component and the
        /// height are divided by 100, and the results are rounded to one decimal. Velocities of
        /// 300, 400 and 0 give 3, 4 and 0, shown as "V: 5m/s". A z of 1234 gives 12.34, shown as
        /// "H: 12.3m". Unknown statuses show nothing.
        /// </summary>
        private void UpdatePilotSpeedHeightAndFlyStatus()
        {
            if(LinkedPlane == null)
            {
                m_SpeedText.text = null;
                m_HeightText.text = null;
                m_FlyText.text = null;
            }
            else
            {
                float xAxisSpeed = LinkedPlane.NetDevice.t206.vel_x / 100f;
                float yAxisSpeed = LinkedPlane.NetDevice.t206.vel_y / 100f;
                float zAxisSpeed = LinkedPlane.NetDevice.t206.vel_z / 100f;
                float speed = Mathf.Round(Mathf.Sqrt(Mathf.Pow(xAxisSpeed, 2f) + Mathf.Pow(yAxisSpeed, 2f) + Mathf.Pow(zAxisSpeed, 2f)) * 10f) / 10f;
                m_SpeedText.text = $"V: {speed}m/s";

                float height = Mathf.Round(LinkedPlane.NetDevice.t206.z / 100f * 10f) / 10f;
                m_HeightText.text = $"H: {height}m";

                //0待机 1模式切换  2锁定（桨叶模式） 3悬停模式 4起飞模式 5飞起 6手动降落 7悬停降落 8紧急降落 9返航降落 10 失控降落
                m_FlyText.text = LinkedPlane.DroneStatus switch
                {
                    //待机
                    0 => GameEntry.Localization.GetString("50209"),
                    //模式切换
                    1 => GameEntry.Localization.GetString("50210"),
                    //锁定（桨叶模式）
                    2 => GameEntry.Localization.GetString("50211"),
                    //悬停模式
                    3 => GameEntry.Localization.GetString("50212"),
                    //起飞模式
                    4 => GameEntry.Localization.GetString("50213"),
                    //飞行
                    5 => GameEntry.Localization.GetString("50214"),
                    //手动降落
                    6 => GameEntry.Localization.GetString("50215"),
                    //悬停降落
                    7 => GameEntry.Localization.GetString("50216"),
                    //紧急降落
                    8 => GameEntry.Localization.GetString("50217"),
                    //返航降落
                    9 => GameEntry.Localization.GetString("50218"),
                    //失控降落
                    10 => GameEntry.Localization.GetString("50219"),
                    _ => null
                };
            }
        }

        /// <summary>
        /// Reads DroneMgr directly. Without a plane, the background is a translucent grey and the
        /// fill is empty. Otherwise the fill is BatteryVolume/100 and the colour follows the
        /// thresholds, so 45 gives a 0.45 fill in yellow.
        /// </summary>
        private void UpdatePowerImageSprite()
        {
            var tempLinkedPlane = GameEntry.DroneMgr.LinkedPlane;
            if(tempLinkedPlane == null)
            {
                m_PowerBackground.color = new Color32(200, 200, 200, 120);
                m_PowerImage.fillAmount = 0f;
                m_PowerText.text = null;
            }
            else
            {
                m_PowerBackground.color = Color.white;

                byte batteryPower = tempLinkedPlane.BatteryVolume;
                m_PowerImage.fillAmount = batteryPower / 100f;
                m_PowerImage.color = batteryPower >= 50 ? m_GreenPowerColor : batteryPower >= 30 ? m_YellowPowerColor : m_RedPowerColor;
                m_PowerText.text = String.Format("{0}", batteryPower);
            }
        }

        /// <summary>
        /// Closes the open panel on a left click outside it. Clicks on the panel or any child keep
        /// it open. A click on its own button is ignored here, so that button's handler toggles the
        /// panel instead of it closing and reopening in the same frame.
        /// </summary>
        private void UpdateDayNightPanel()
        {
            if(!m_DayNightPanel.gameObject.activeSelf || !Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }

            // Objects are compared by GetHashCode values, using the hash InputUtility reports for
            // the clicked object.
            var instanceId = InputUtility.GetClickedGameObjectHashCode();
            var buttonInstanceId = m_DayNightButton.gameObject.GetHashCode();
            if(instanceId == buttonInstanceId)
            {
                return;
            }
            var panelInstanceId = m_DayNightPanel.gameObject.GetHashCode();
            var isChildren = InputUtility.CheckClickedIsChildren(m_DayNightPanel.gameObject, instanceId);
            if(instanceId != panelInstanceId && !isChildren)
            {
                ShowOrHideDayNightPanel(false);
            }
        }

        /// <summary>
        /// Swaps the sprite each frame from DroneMgr.NetworkAlive. The button itself only opens the
        /// system WiFi settings.
        /// </summary>
        private void UpdateWiFiButtonSprite()
        {
            bool networkAlive = GameEntry.DroneMgr.NetworkAlive;
            m_WiFiButton.image.overrideSprite = networkAlive ? m_WiFiOnSprite : m_WiFiOffSprite;
        }

        /// <summary>
        /// Runs every frame. While the lock is armed it requests a tip; the tip's condition clears
        /// the flag, hides the slider after 2.4 s and closes the tip after 2.5 s, but never while
        /// the slider is held. The slider is then clamped to 0.14–1 and checked for a release.
        /// </summary>
        protected void RefreshLockSliderValues()
        {
            if(m_LockedPaddle)
            {
                /* 已进入单机编程绿屏锁定桨叶模式
                 * 再次发送锁浆提示为：飞机已进入单机编程绿屏锁定桨叶模式
                 * 最大停留时间为2.5秒*/
                var beginTime = DateTime.Now;
                var tipContent = GameEntry.Localization.GetString("30240");
                // m_LockedPaddle becomes false only when this condition first runs, so a tip is
                // requested on every frame until then.
                GameEntry.ShowMessageMgr.ShowTip(tipContent, () =>
                {
                    m_LockedPaddle = false;

                    if((DateTime.Now - beginTime).TotalSeconds >= 2.4f && !m_LockSlider.isOnPointerDown)
                    {
                        m_LockSlider.gameObject.SetActive(false);
                    }

                    return (DateTime.Now - beginTime).TotalSeconds >= 2.5f && !m_LockSlider.isOnPointerDown;
                }, TipItem.TipsLevel.Second);
            }

            var begin = 0.14f;
            var end = 1f;
            // The clamp keeps the slider at or above 0.14 even if the UI lets it go lower.
            m_LockSlider.value = Mathf.Clamp(m_LockSlider.value, begin, end);

            if(m_LockSlider.gameObject.activeSelf)
            {
                // Releasing at the full value sends the lock command in Flight command mode,
                // resets the slider and hides it. Releasing anywhere short of 1 only snaps it back
                // to 0.14. isOnPointerUp is consumed, so each release is handled once.
                if(m_LockSlider.value >= end && m_LockSlider.isOnPointerUp)
                {
                    m_LockSlider.isOnPointerUp = false;
                    LinkedManager.Locked(FormationCmdMode.Flight);
                    m_LockSlider.value = begin;
                    m_LockSlider.gameObject.SetActive(false);
                    m_LockedPaddle = false;
                }

                if(m_LockSlider.value < end && m_LockSlider.isOnPointerUp)
                {
                    m_LockSlider.value = begin;
                    m_LockSlider.isOnPointerUp = false;
                }
            }
        }

        /// <summary>
        /// Marks a simulation rather than a real-machine run and flips the play state. It
        /// broadcasts Playing or Standby, and disables take-off while the simulation plays.
        /// </summary>
        private void OnRunningButtonClickEvent()
        {
            m_SingleProgramming.IsRunSimulation = true;
            m_SingleProgramming.IsRunRealMachine = false;

            UpdateRunningButtonSprite(!m_Playing);

            var status = m_Playing ? ProgrammingStatus.Playing : ProgrammingStatus.Standby;
            FireRunningSingleButtonClickEventArgs(status);

            m_RunningButton.interactable = true;
            m_TakeOffButton.interactable = !m_Playing;
        }

        /// <summary>
        /// Keeps the flag and the sprite in step. Several handlers force the stopped state through
        /// here.
        /// </summary>
        private void UpdateRunningButtonSprite(bool playing)
        {
            m_Playing = playing;
            m_RunningButton.image.overrideSprite = m_Playing ? m_RunningSprite : m_StopSprite;
        }

        /// <summary>
        /// Other parts of the program react to this event to start or stop the run; this form only
        /// reports the requested status.
        /// </summary>
        private void FireRunningSingleButtonClickEventArgs(ProgrammingStatus status)
        {
            RunningSingleButtonClickEventArgs eventArgs = RunningSingleButtonClickEventArgs.Create(status);
            GameEntry.Event.Fire(this, eventArgs);
        }

        /// <summary>
        /// Stops the run, restores the default view, and re-enables both run buttons.
        /// OnDisConnectedDevice also calls this after a mid-flight disconnect.
        /// </summary>
        private void OnResetButtonClickEvent()
        {
            UpdateRunningButtonSprite(false);
            FireRunningSingleButtonClickEventArgs(ProgrammingStatus.Stopped);
            ResetViewButtonsTextAndViewMode();
            m_RunningButton.interactable = m_TakeOffButton.interactable = true;
        }

        private void OnTakeOffButtonPointerDown(BaseEventData baseEventData)
        {
            // The start time is set 0.2 s in the future, so the first 0.2 s of a hold produce no
            // fill.
            m_PressDateTime = DateTime.Now.AddSeconds(m_DelaySeconds);
            m_ClickDateTime = default(System.DateTime);
            m_TakeOffProgressPanel.gameObject.SetActive(true);
        }

        private void OnTakeOffButtonPointerUp(BaseEventData baseEventData)
        {
            // Release clears the press time and records the release time. The per-frame update
            // then decides when to hide the panel.
            m_PressDateTime = default(System.DateTime);
            m_ClickDateTime = DateTime.Now;
        }

        private void OnTakeOffButtonPointerDeselect(BaseEventData baseEventData)
        {
            // Losing selection cancels the press outright and hides the panel.
            m_ClickDateTime = m_PressDateTime = default(System.DateTime);
            m_TakeOffProgressPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// With the panel hidden, the fill resets to 0. While held, the fill is the time since the
        /// delayed start divided by 1 s, clamped to 0–1, and reaching 1 clears the press and
        /// triggers take-off or landing once. After a release, a panel with any fill hides on the
        /// next frame. One released before the fill began stays up to 3 s, so a 0.1 s tap leaves it
        /// visible with no fill.
        /// </summary>
        private void UpdateTakeOffProgressWhenPressTakeOffButton()
        {
            if(!m_TakeOffProgressPanel.gameObject.activeSelf)
            {
                m_TakeOffProgressImage.fillAmount = 0f;
                return;
            }

            if(m_PressDateTime != default(System.DateTime))
            {
                var deltaTime = DateTime.Now - m_PressDateTime;
                // Before the delayed start the elapsed time is negative, and the clamp keeps it at
                // 0.
                var percent = Mathf.Clamp((float)deltaTime.TotalSeconds / m_MaxPressSeconds, 0f, 1f);
                m_TakeOffProgressImage.fillAmount = percent;
                if(percent >= 1f)
                {
                    m_PressDateTime = default(System.DateTime);
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                    TakeOffOrLandPilotInOnlineMode();
                }
            }
            else if(m_ClickDateTime != default(System.DateTime))
            {
                var deltaTime = DateTime.Now - m_ClickDateTime;
                if(m_TakeOffProgressImage.fillAmount > 0f || deltaTime.TotalSeconds >= m_MaxClickSeconds)
                {
                    m_ClickDateTime = default(System.DateTime);
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// While flying, this broadcasts Stopped and sends a land command unless the current status
        /// has become 0 or 2, then re-enables both buttons. On the ground it aborts if the firmware
        /// check starts a download. Otherwise it marks a real-machine run, broadcasts Playing and
        /// disables the simulation button.
        /// </summary>
        private void TakeOffOrLandPilotInOnlineMode()
        {
            if(m_Flying)
            {
                var status = ProgrammingStatus.Stopped;
                FireRunningSingleButtonClickEventArgs(status);

                if(LinkedPlane != null && LinkedPlane.DroneStatus != 0 && LinkedPlane.DroneStatus != 2)
                {
                    LinkedManager.Land(FormationCmdMode.Program);
                }

                m_RunningButton.interactable = true;
                m_TakeOffButton.interactable = true;
            }
            else
            {
                //检查飞机固件，若需下载升级则停止起飞操作
                bool downloadingFirmware = GameEntry.DroneMgr.ForceDownloadAndUpgradePilotFirmware(new LinkedPlane[] { LinkedPlane });
                // When the firmware check reports a download, nothing is fired and the run flags
                // are left unchanged.
                if(downloadingFirmware) return;

                m_SingleProgramming.IsRunSimulation = false;
                m_SingleProgramming.IsRunRealMachine = true;

                var status = ProgrammingStatus.Playing;
                FireRunningSingleButtonClickEventArgs(status);

                m_RunningButton.interactable = false;
                m_TakeOffButton.interactable = true;
            }
        }

        /// <summary>
        /// Derives m_Flying from the live status each frame. While the real-machine flag is set,
        /// the simulation button is forced to stopped and disabled. That flag stays set until the
        /// running button marks a simulation again.
        /// </summary>
        private void UpdateTakeOffButtonSpriteByDroneStatus()
        {
            m_Flying = LinkedPlane != null && LinkedPlane.DroneStatus != 0 && LinkedPlane.DroneStatus != 2;
            UpdateTakeOffButtonSprite();

            if(m_SingleProgramming.IsRunRealMachine)
            {
                UpdateRunningButtonSprite(false);
                m_RunningButton.interactable = false;
                m_TakeOffButton.interactable = true;
            }
        }

        protected void UpdateTakeOffButtonSprite()
        {
            // While flying, the button shows the landing sprite and label, so the same hold
            // gesture lands the drone.
            m_TakeOffButton.image.overrideSprite = m_Flying ? m_LandSprite : m_TakeOffSprite;
            m_TakeOffButtonText.text = m_Flying ? GameEntry.Localization.GetString("30219") : GameEntry.Localization.GetString("30218");
        }

        /// <summary>
        /// While flying, elapsed frame time is added up, so 60 frames of 0.016 s add 0.96 s. When
        /// the drone lands, the running total resets, but the last value shown is kept until the
        /// next flight starts.
        /// </summary>
        private void UpdateVideoFormFlightTime(float elapseSeconds)
        {
            if(m_Flying)
            {
                m_TempFlyingTime += elapseSeconds;
                m_CurrentFlyingTime = m_TempFlyingTime;
            }
            else
            {
                m_TempFlyingTime = 0f;
            }

            if(m_VideoForm)
            {
                m_VideoForm.UpdateFlightTime(m_CurrentFlyingTime);
            }
        }

        private void OnRoamViewButtonClickEvent()
        {
            SwapButtonText(0, m_RoamingViewButton);
        }

        private void OnTrackingViewButtonClickEvent()
        {
            SwapButtonText(1, m_TrackingViewButton);
        }

        private void OnFPVViewButtonClickEvent()
        {
            SwapButtonText(2, m_FPVViewButton);
        }

        private void OnTopViewButtonClickEvent()
        {
            SwapButtonText(3, m_TopViewButton);
        }

        private void OnDefaultViewButtonClickEvent()
        {
            SwapButtonText(4, m_DefaultViewButton);
        }

        /// <summary>
        /// The default button toggles the panel. Any other button exchanges its slot with the last
        /// slot, applies the mode it held, and swaps its label with the default button's label.
        /// From the initial order, clicking tracking (slot 1) applies Tracking and leaves Default
        /// in slot 1. Clicking that button again brings Default back. Buttons are compared by
        /// GetHashCode.
        /// </summary>
        private void SwapButtonText(int index, Button clickedButton)
        {
            if(clickedButton.GetHashCode() == m_DefaultViewButton.GetHashCode())
            {
                ShowOrHideViewButtonsPanel(!m_ViewButtonsPanel.gameObject.activeSelf);
            }
            else
            {
                var lastIndex = m_ViewModes.Length - 1;
                var viewMode = m_ViewModes[index];
                m_ViewModes[index] = m_ViewModes[lastIndex];
                m_ViewModes[lastIndex] = viewMode;

                // The applied mode is the one now in the last slot, which the default button's
                // label shows after the swap below.
                m_SingleProgramming.UpdateViewMode(viewMode);

                var originalButtonText = m_DefaultViewButton.GetComponentInChildren<Text>();
                var clickedButtonText = clickedButton.GetComponentInChildren<Text>();
                var overrideText = originalButtonText.text;
                originalButtonText.text = clickedButtonText.text;
                clickedButtonText.text = overrideText;

                ShowOrHideViewButtonsPanel(false);
            }
        }

        /// <summary>
        /// Restores the button order and labels and applies the default view. The reset flow calls
        /// this.
        /// </summary>
        private void ResetViewButtonsTextAndViewMode()
        {
            InitViewButtonsPanel();
            m_SingleProgramming.UpdateViewMode(ViewMode.Default);
        }

        /// <summary>
        /// Closes the view panel on a left click elsewhere. Only the panel object and the five
        /// button objects count as inside; any other clicked object, even one under the panel,
        /// closes it.
        /// </summary>
        private void UpdateViewButtonsPanel()
        {
            if(!m_ViewButtonsPanel.gameObject.activeSelf || !Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }

            var instanceId = InputUtility.GetClickedGameObjectHashCode();
            var panelInstanceId = m_ViewButtonsPanel.gameObject.GetHashCode();
            var defaultViewInstanceId = m_DefaultViewButton.gameObject.GetHashCode();
            var roamingViewInstanceId = m_RoamingViewButton.gameObject.GetHashCode();
            var trackingViewInstanceId = m_TrackingViewButton.gameObject.GetHashCode();
            var fpvViewInstanceId = m_FPVViewButton.gameObject.GetHashCode();
            var topViewInstanceId = m_TopViewButton.gameObject.GetHashCode();
            if(instanceId == panelInstanceId || instanceId == defaultViewInstanceId || instanceId == roamingViewInstanceId || instanceId == trackingViewInstanceId ||
                instanceId == fpvViewInstanceId || instanceId == topViewInstanceId)
            {
                return;
            }
            ShowOrHideViewButtonsPanel(false);
        }

        private void ShowOrHideViewButtonsPanel(bool active)
        {
            // Only toggles visibility; slot order and labels are left as they are.
            m_ViewButtonsPanel.gameObject.SetActive(active);
        }
    }
}
