/*
 * Runs the drone-dance simulation screen. OnOpen reads the dance step data, folder path and store
 * mode from the ProcedureMain passed as userData, builds a SimulationModule, prepares the panels,
 * playback speed and flight-range texts, and then shows the drones. OnUpdate ticks the module
 * every frame, keeps the position list in step with the module's drone list, pushes progress and
 * play status, and closes popup panels on outside clicks. Playback speed is stored as
 * Application.targetFrameRate and moved in steps of 15 between 30 and 90. OnClose clears the
 * shared ProcedureMain fields, shuts the module and list items down, and puts the frame rate back
 * to 60.
 */
using GameFramework.Event;
using UnityGameFramework.Runtime;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using static UnityEngine.UI.Button;

namespace GameMain
{
    public class SimulationForm : UGuiForm
    {
        /// <summary>
        /// Cast from userData in OnOpen; supplies the dance step info, folder path and store mode,
        /// which OnClose resets on it.
        /// </summary>
        private ProcedureMain m_ProcedureMain;
        private DanceStepInfo m_DanceStepInfo;
        private SimulationModule m_SimulationModule;
        private string m_DanceStepFloderPath;

        [SerializeField] private Button m_ReturnButton;
        [SerializeField] private Text m_DanceNameText;

        [Header("最小间距")]
        [SerializeField] private Button m_MinSpaceButton;
        [SerializeField] private RectTransform m_MinSpacePanel;
        [SerializeField] private InputField m_MinSpaceInputField;
        [SerializeField] private Button m_CancelMinSpaceButton;
        [SerializeField] private Button m_ConfirmMinSpaceButton;
        /// <summary>
        /// Reset to 60 on every open. Only the confirm button changes it, and each change is
        /// forwarded to the module through UpdateMinSpace.
        /// </summary>
        public int MinSpace { get; private set; } = 60;

        [Header("飞行范围")]
        [SerializeField] private RectTransform m_FlightRangeGroup;
        [SerializeField] private Text m_MaxAltitudeText;
        [SerializeField] private Text m_HorizontalText;
        [SerializeField] private Text m_VerticalText;

        [Header("坐标列表")]
        [SerializeField] private RectTransform m_PositionListGroup;
        [SerializeField] private RectTransform m_DancePositionItemParent;
        [SerializeField] private DancePositionItem m_DancePositionItemPrefab;
        /// <summary>
        /// Rebuilt from the parent's children, inactive ones included, by
        /// ShowOrHideDancePositionItems on every frame.
        /// </summary>
        private DancePositionItem[] m_DancePositionItems;

        [Header("白天黑夜面板")]
        [SerializeField] private RectTransform m_DayNightPanel;
        [SerializeField] private Button m_DayNightButton;
        [SerializeField] private Toggle m_DayToggle;
        [SerializeField] private Toggle m_NightToggle;
        [SerializeField] private Toggle m_FlightRangeToggle;
        [SerializeField] private Toggle m_PositionListToggle;
        [SerializeField] private Toggle m_WireframeToggle;
        [SerializeField] private Toggle m_DanceIDToggle;
        /// <summary>
        /// Looked up with FindObjectOfType in InitSimulationForm. The toggle handlers look it up
        /// again when it is missing.
        /// </summary>
        private SkyboxComponent m_SkyboxComponent;

        [Header("视角切换")]
        [SerializeField] private Button m_DefaultViewButton;
        [SerializeField] private Transform m_ViewButtonsPanel;
        [SerializeField] private Button m_RoamingViewButton;
        [SerializeField] private Button m_TrackingViewButton;
        [SerializeField] private Button m_TopViewButton;
        /// <summary>
        /// The last slot holds the mode whose label is on the default button. Slots 0 to 2 hold the
        /// modes behind the roaming, tracking and top-view buttons, and SwapButtonText exchanges
        /// the clicked slot with the last one.
        /// </summary>
        private readonly ViewMode[] m_ViewModes = new[] { ViewMode.Roaming, ViewMode.Tracking, ViewMode.TopView, ViewMode.Default };

        [Header("仿真运行")]
        [SerializeField] private Text m_DanceFrameText;
        [SerializeField] private Text m_CurrentTimeText;
        [SerializeField] private Text m_TotalTimeText;
        [SerializeField] private Slider m_ProgressSlider;
        [SerializeField, Tooltip("运行/暂停仿真")] private Button m_PlayButton;
        [SerializeField] private Sprite m_PlaySprite;
        [SerializeField] private Sprite m_PauseSprite;
        [SerializeField, Tooltip("帧率减小")] private Button m_RewindButton;
        [SerializeField, Tooltip("帧率增大")] private Button m_ForwardButton;
        /// <summary>
        /// While true, RefreshSimulationPorgress leaves the slider value alone, so the module's
        /// progress does not overwrite the user's drag.
        /// </summary>
        private bool m_DraggingProgressSlider;
        /// <summary>
        /// Holds the play or pause choice. The module is still told Paused while the
        /// minimum-spacing panel is open.
        /// </summary>
        private bool m_Simulating;

        /// <summary>
        /// 舞步偏移量
        /// </summary>
        private Vector2 m_DanceStepOffset = Vector2.zero;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_ProcedureMain = userData as ProcedureMain;
            if (m_ProcedureMain == null)
            {
                Log.Warning("ProcedureMain is invalid when open SimulationForm.");
            }

            // Reset before the panel is hidden so the input field shows the default value again.
            MinSpace = 60;
            ShowOrHideMinSpacePanel(false);

            // 仿真场景初始化
            m_SimulationModule = new SimulationModule();
            // The module is initialised before it receives the spacing value and before the drones
            // are shown.
            m_SimulationModule.Initialize();
            m_SimulationModule.UpdateMinSpace(MinSpace);

            // 展示仿真飞机
            m_DanceStepInfo = m_ProcedureMain.DanceStepInfo;
            m_DanceStepFloderPath = m_ProcedureMain.DanceStepFolderPath;
            LocationMode locationMode;
            // positionType 1 selects UWB; 2 and any other value select QR.
            switch (m_DanceStepInfo.positionType) {
                case 1: locationMode = LocationMode.UWB; break;
                case 2: locationMode = LocationMode.QR; break;
                default: locationMode = LocationMode.QR; break;
            }
            StoreMode storeMode = m_ProcedureMain.StoreMode;
            // Must run before ShowSimulationDrones, because it computes m_DanceStepOffset, which
            // that call consumes, and it also sets the playback frame rate.
            InitSimulationForm();
            m_SimulationModule.ShowSimulationDrones(m_DanceStepInfo, m_DanceStepFloderPath, m_DanceStepOffset, locationMode, storeMode);
            // Resets the view order and labels, which SwapButtonText may have permuted during an
            // earlier session.
            InitViewButtonsPanel();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // The module advances first, so the list items and progress read below reflect this
            // frame's state.
            m_SimulationModule.OnUpdate();
            ShowOrHideDancePositionItems();
            RefreshSimulationPorgress();
            RefreshDayNightPanel();
            UpdateViewButtonsPanel();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Clears the values on this form and on ProcedureMain together; StoreMode goes back to
            // Universal.
            m_ProcedureMain.DanceStepInfo = m_DanceStepInfo = default;
            m_ProcedureMain.DanceStepFolderPath = m_DanceStepFloderPath = null;
            m_ProcedureMain.StoreMode = StoreMode.Universal;
            m_ProcedureMain = null;

            ShowOrHideMinSpacePanel(false);
            m_SimulationModule.Shutdown();
            m_SimulationModule = null;

            // The items are shut down, but their GameObjects stay under the parent and are reused
            // on the next open.
            if (m_DancePositionItems != null)
            {
                for (int i = 0; i < m_DancePositionItems.Length; i++)
                {
                    m_DancePositionItems[i].Shutdown();
                }
                m_DancePositionItems = null;
            }

            m_DraggingProgressSlider = false;

            if (m_SkyboxComponent)
            {
                m_SkyboxComponent.SwitchToDayOrNight(false);
                m_SkyboxComponent.ShowOrHideGrid(false);
            }
            m_SkyboxComponent = null;

            // InitSimulationForm and the speed buttons change the global frame rate, so it is
            // restored here.
            Application.targetFrameRate = 60;
        }

        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_MinSpaceButton.onClick.AddListener(OnMinSpaceButtonClickEvent);
            // Restricts typing to integers; OnMinSpaceInputFieldEndEdit still validates the
            // result.
            m_MinSpaceInputField.contentType = InputField.ContentType.IntegerNumber;
            m_MinSpaceInputField.onEndEdit.AddListener(OnMinSpaceInputFieldEndEdit);
            m_CancelMinSpaceButton.onClick.AddListener(OnCancelMinSpaceButtonClickEvent);
            m_ConfirmMinSpaceButton.onClick.AddListener(OnConfirmMinSpaceButtonClickEvent);
            m_DayNightButton.onClick.AddListener(OnDayNightButtonClickEvent);
            m_DayToggle.onValueChanged.AddListener(OnDayToggleValueChanged);
            m_NightToggle.onValueChanged.AddListener(OnNightToggleValueChanged);
            m_FlightRangeToggle.onValueChanged.AddListener(OnFlightRangeToggleValueChanged);
            m_PositionListToggle.onValueChanged.AddListener(OnPositionListToggleValueChanged);
            m_WireframeToggle.onValueChanged.AddListener(OnWireframeToggleValueChanged);
            m_DanceIDToggle.onValueChanged.AddListener(OnDanceIDToggleValueChanged);
            m_DefaultViewButton.onClick.AddListener(OnDefaultViewButtonClickEvent);
            m_RoamingViewButton.onClick.AddListener(OnRoamViewButtonClickEvent);
            m_TrackingViewButton.onClick.AddListener(OnTrackingViewButtonClickEvent);
            m_TopViewButton.onClick.AddListener(OnTopViewButtonClickEvent);
            m_PlayButton.onClick.AddListener(OnPlayButtonClickEvent);
            m_RewindButton.onClick.AddListener(OnRewindButtonClickEvent);
            m_ForwardButton.onClick.AddListener(OnForwardButtonClickEvent);
            // Slider pointer events are used instead of onValueChanged, so the form knows when a
            // drag starts and ends.
            m_ProgressSlider.AddEventTriggerEvent(EventTriggerType.PointerDown, OnProgressSliderPointerDown);
            m_ProgressSlider.AddEventTriggerEvent(EventTriggerType.Drag, OnProgressSliderDragging);
            m_ProgressSlider.AddEventTriggerEvent(EventTriggerType.PointerUp, OnProgressSliderPointerUp);
        }

        /// <summary>
        /// 返回按钮点击
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// 最小间距按钮点击
        /// </summary>
        private void OnMinSpaceButtonClickEvent()
        {
            ShowOrHideMinSpacePanel(true);
        }

        /// <summary>
        /// 最小间距输入域结束编辑
        /// </summary>
        private void OnMinSpaceInputFieldEndEdit(string value)
        {
            // Parsed values are clamped to 0..300 and written back, so "500" becomes "300" and
            // "-5" becomes "0". Text that fails to parse, such as an empty field, falls back to
            // the current MinSpace. Nothing is applied until confirm.
            if (int.TryParse(value, out int minSpace))
            {
                // 限制间距大小,最大300
                minSpace = Mathf.Clamp(minSpace, 0, 300);
                m_MinSpaceInputField.text = string.Format("{0}", minSpace);
            }
            else
            {
                m_MinSpaceInputField.text = string.Format("{0}", MinSpace);
            }
        }

        /// <summary>
        /// 取消最小间距
        /// </summary>
        private void OnCancelMinSpaceButtonClickEvent()
        {
            ShowOrHideMinSpacePanel(false);
        }

        /// <summary>
        /// 确认间距值
        /// </summary>
        private void OnConfirmMinSpaceButtonClickEvent()
        {
            // Parses the field again. Text that fails to parse keeps the previous MinSpace. The
            // normalised value is written back before it is sent to the module.
            bool ret = int.TryParse(m_MinSpaceInputField.text, out int minSpace);
            MinSpace = ret ? minSpace : MinSpace;
            m_MinSpaceInputField.text = string.Format("{0}", MinSpace);
            m_SimulationModule.UpdateMinSpace(MinSpace);
            ShowOrHideMinSpacePanel(false);
        }

        private void ShowOrHideMinSpacePanel(bool active)
        {
            m_MinSpacePanel.gameObject.SetActive(active);
            // The text is reset on both show and hide, so cancelling throws away an unconfirmed
            // edit.
            m_MinSpaceInputField.text = string.Format("{0}", MinSpace);
        }

        /// <summary>
        /// 白天黑夜按钮点击
        /// </summary>
        private void OnDayNightButtonClickEvent()
        {
            bool active = m_DayNightPanel.gameObject.activeSelf;
            ShowOrHideDayNightPanel(!active);
        }

        /// <summary>
        /// 播放/暂停按钮点击
        /// </summary>
        private void OnPlayButtonClickEvent()
        {
            // Only flips the flag and the sprite. The module hears about it on the next frame
            // through RefreshSimulationPorgress.
            bool simulating = !m_Simulating;
            UpdatePlayButtonSprite(simulating);
        }

        /// <summary>
        /// 帧率减小
        /// </summary>
        private void OnRewindButtonClickEvent()
        {
            // -15 moves down one speed step, for example 45 to 30 ("x1.5" to "x1"). At 30 the
            // clamp in UpdateTargetFrameRate keeps the rate unchanged.
            if (m_SimulationModule.SimulationPorgress > 0 && m_SimulationModule.SimulationPorgress < 100)
            {
                UpdateTargetFrameRate(-15);
            }
        }

        /// <summary>
        /// 帧率增大
        /// </summary>
        private void OnForwardButtonClickEvent()
        {
            // +15 moves up one speed step, for example 60 to 75 ("x2" to "x2.5"). At 90 the rate
            // stays at 90.
            if (m_SimulationModule.SimulationPorgress > 0 && m_SimulationModule.SimulationPorgress < 100)
            {
                UpdateTargetFrameRate(15);
            }
        }

        /// <summary>
        /// Starts a seek: the module gets the slider value with true, and play state is set to
        /// running.
        /// </summary>
        private void OnProgressSliderPointerDown(BaseEventData baseEventData)
        {
            m_DraggingProgressSlider = true;
            m_SimulationModule.DraggingSimulationProgress(m_ProgressSlider.value, true);
            UpdatePlayButtonSprite(true);
        }

        /// <summary>
        /// Called repeatedly while dragging, with the same effect as pointer down, so the module
        /// follows the slider position.
        /// </summary>
        private void OnProgressSliderDragging(BaseEventData baseEventData)
        {
            m_DraggingProgressSlider = true;
            m_SimulationModule.DraggingSimulationProgress(m_ProgressSlider.value, true);
            UpdatePlayButtonSprite(true);
        }

        /// <summary>
        /// Ends the seek: the flag clears so the slider follows the module again, false is passed,
        /// and playback stays in the running state.
        /// </summary>
        private void OnProgressSliderPointerUp(BaseEventData baseEventData)
        {
            m_DraggingProgressSlider = false;
            m_SimulationModule.DraggingSimulationProgress(m_ProgressSlider.value, false);
            UpdatePlayButtonSprite(true);
        }

        /// <summary>
        /// 初始化仿真场景
        /// </summary>
        private void InitSimulationForm()
        {
            // 按钮
            UpdatePlayButtonSprite(false);

            // 昼夜切换
            m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            if (m_SkyboxComponent)
            {
                m_SkyboxComponent.SwitchToDayOrNight(false);
                m_SkyboxComponent.ShowOrHideGrid(false);
            }
            // Assigning isOn raises onValueChanged when the value changes, so these lines also run
            // the handlers wired in ButtonsAddListener.
            m_DayToggle.isOn = true;
            m_NightToggle.isOn = false;
            m_WireframeToggle.isOn = false;

            // 舞蹈ID
            m_DanceIDToggle.isOn = true;

            // 队形名称展示
            m_DanceNameText.text = GameEntry.ExternalData.GetDanceStepName(m_DanceStepInfo);

            m_FlightRangeToggle.isOn = true;
            m_FlightRangeGroup.gameObject.SetActive(true);
            StoreMode storeMode = m_ProcedureMain.StoreMode;
            m_DanceStepOffset = GameEntry.ExternalData.GetDanceStepOffset(storeMode, m_DanceStepFloderPath);
            // Returns the dance pace and the horizontal, vertical and altitude extents used by the
            // labels below.
            GameEntry.ExternalData.GetDanceStepFlightRange(m_DanceStepFloderPath, m_DanceStepOffset, out int dancePace, out float horiOffset, out float vertOffset, out float altitude);
            m_HorizontalText.text = string.Format("{0}: {1:F0}", GameEntry.Localization.GetString("61005"), horiOffset);
            m_VerticalText.text = string.Format("{0}: {1:F0}", GameEntry.Localization.GetString("61006"), vertOffset);
            m_MaxAltitudeText.text = string.Format("{0}: {1:F0}", GameEntry.Localization.GetString("61004"), altitude);
            // A pace of 0 or less keeps the current frame rate. A pace such as 50 is not one of
            // the speed steps: it displays as "x1" and steps 50, 65, 80, 90.
            dancePace = dancePace > 0 ? dancePace : Application.targetFrameRate;
            Application.targetFrameRate = dancePace;

            // 仿真进度
            m_CurrentTimeText.text = "00:00";
            m_TotalTimeText.text = DateTimeUtility.GetDateTime(m_DanceStepInfo.duration, true);
            // Progress starts at zero, and the drag flag is cleared in case a drag was still
            // active.
            m_ProgressSlider.value = 0;
            m_DraggingProgressSlider = false;

            // 坐标列表
            m_PositionListToggle.isOn = true;
            m_PositionListGroup.gameObject.SetActive(true);
            // The day/night panel always starts hidden; it opens through
            // OnDayNightButtonClickEvent.
            ShowOrHideDayNightPanel(false);
        }

        /// <summary>
        /// 更新目标帧率
        /// </summary>
        /// <param name="frameRate"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        private void UpdateTargetFrameRate(int frameRate, int minValue = 30, int maxValue = 90)
        {
            // The step is added and then clamped, so 90+15=105 gives 90 and 30-15=15 gives 30.
            int targetFrameRate = Mathf.Clamp(Application.targetFrameRate + frameRate, minValue, maxValue);
            Application.targetFrameRate = targetFrameRate;
        }

        /// <summary>
        /// 刷新仿真进度
        /// </summary>
        private void RefreshSimulationPorgress()
        {
            // 仿真进度
            float porgress = m_SimulationModule.SimulationPorgress;
            // While dragging, porgress stays unclamped and still drives the time text below.
            if (!m_DraggingProgressSlider)
            {
                porgress = Mathf.Clamp(porgress, 0, 1);
                m_ProgressSlider.value = porgress;
            }

            // 帧率
            m_DanceFrameText.text = Application.targetFrameRate switch
            {
                30 => "x1",
                45 => "x1.5",
                60 => "x2",
                75 => "x2.5",
                90 => "x3",
                _ => "x1"
            };

            // 仿真状态
            SimulationModule.SimulationStatus simulationStatus = !m_MinSpacePanel.gameObject.activeSelf && m_Simulating
                ? SimulationModule.SimulationStatus.Playing
                : SimulationModule.SimulationStatus.Paused;
            m_SimulationModule.UpdateSimulationStatus(simulationStatus);

            // 仿真时间
            int seconds = Mathf.FloorToInt(m_DanceStepInfo.duration * porgress);
            m_CurrentTimeText.text = DateTimeUtility.GetDateTime(seconds, true);
        }

        /// <summary>
        /// 更新播放按钮图片
        /// </summary>
        /// <param name="simulating"></param>
        private void UpdatePlayButtonSprite(bool simulating)
        {
            // The flag and the sprite change together: the pause sprite shows while running.
            m_Simulating = simulating;
            m_PlayButton.image.overrideSprite = simulating ? m_PauseSprite : m_PlaySprite;
        }

        /// <summary>
        /// 显示或隐藏坐标列表项
        /// </summary>
        private void ShowOrHideDancePositionItems()
        {
            // Skips the update until the module holds exactly dronenum drones, so the list is
            // never built from a partly filled drone list.
            int droneNum = m_DanceStepInfo.dronenum;
            if (droneNum <= 0 || m_SimulationModule == null || m_SimulationModule.DroneList.Count != droneNum)
            {
                return;
            }

            m_DancePositionItems = m_DancePositionItemParent.GetComponentsInChildren<DancePositionItem>(true);
            int itemsLength = m_DancePositionItems == null ? 0 : m_DancePositionItems.Length;
            // Creates the missing items or hides the extra ones. Because this runs every frame,
            // Initialize is called on every active item each frame.
            if (droneNum >= itemsLength)
            {
                ShowDancePositionItems(itemsLength, droneNum);
            }
            else
            {
                HideDancePositionItems(itemsLength, droneNum);
            }
        }

        /// <summary>
        /// 展示坐标列表项
        /// </summary>
        /// <param name="itemsLength"></param>
        /// <param name="droneNum"></param>
        private void ShowDancePositionItems(int itemsLength, int droneNum)
        {
            // With 5 existing items and 8 drones, items 0 to 4 are reused and items 5 to 7 are
            // instantiated.
            for (int i = 0; i < droneNum; i++)
            {
                Drone drone = m_SimulationModule.DroneList[i];
                if (i < itemsLength)
                {
                    m_DancePositionItems[i].gameObject.SetActive(true);
                    m_DancePositionItems[i].Initialize(drone);
                }
                else
                {
                    DancePositionItem item = Instantiate(m_DancePositionItemPrefab, m_DancePositionItemParent);
                    // D3 pads the index, so index 7 is named "DancePositionItem007".
                    item.gameObject.name = string.Format("DancePositionItem{0:D3}", i);
                    item.Initialize(drone);
                }
            }
            // Read again so the array includes the items just instantiated.
            m_DancePositionItems = m_DancePositionItemParent.GetComponentsInChildren<DancePositionItem>(true);
        }

        /// <summary>
        /// 隐藏坐标列表项
        /// </summary>
        /// <param name="itemsLength"></param>
        /// <param name="droneNum"></param>
        private void HideDancePositionItems(int itemsLength, int droneNum)
        {
            // With 5 items and 3 drones, items 0 to 2 stay active and items 3 and 4 are hidden and
            // shut down.
            for (int i = 0; i < itemsLength; i++)
            {
                if (i < droneNum)
                {
                    Drone drone = m_SimulationModule.DroneList[i];
                    m_DancePositionItems[i].gameObject.SetActive(true);
                    m_DancePositionItems[i].Initialize(drone);
                }
                else
                {
                    m_DancePositionItems[i].gameObject.SetActive(false);
                    m_DancePositionItems[i].Shutdown();
                }
            }
        }

        /// <summary>
        /// 显示或隐藏白天黑夜面板
        /// </summary>
        /// <param name="active"></param>
        private void ShowOrHideDayNightPanel(bool active)
        {
            m_DayNightPanel.gameObject.SetActive(active);
        }

        private void OnDayToggleValueChanged(bool isOn)
        {
            // Only the toggle that turns on acts, so switching between day and night applies just
            // one change.
            if (!isOn)
            {
                return;
            }
            if (!m_SkyboxComponent)
            {
                m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            }
            if (m_SkyboxComponent)
            {
                m_SkyboxComponent.SwitchToDayOrNight(false);
            }
        }

        private void OnNightToggleValueChanged(bool isOn)
        {
            if (!isOn)
            {
                return;
            }
            if (!m_SkyboxComponent)
            {
                m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            }
            if (m_SkyboxComponent)
            {
                m_SkyboxComponent.SwitchToDayOrNight(true);
            }
        }

        private void OnFlightRangeToggleValueChanged(bool isOn)
        {
            m_FlightRangeGroup.gameObject.SetActive(isOn);
        }

        private void OnPositionListToggleValueChanged(bool isOn)
        {
            m_PositionListGroup.gameObject.SetActive(isOn);
        }

        private void OnWireframeToggleValueChanged(bool isOn)
        {
            // Unlike the day and night handlers, this acts on both states and shows or hides the
            // grid.
            if (!m_SkyboxComponent)
            {
                m_SkyboxComponent = FindObjectOfType<SkyboxComponent>();
            }
            if (m_SkyboxComponent)
            {
                m_SkyboxComponent.ShowOrHideGrid(isOn);
            }
        }

        private void OnDanceIDToggleValueChanged(bool isOn)
        {
            // Visits every entity in the "Drone" group and switches each drone's dance ID display
            // to match the toggle.
            var droneEntityGroup = GameEntry.Entity.GetEntityGroup("Drone");
            //获取该组里的所有Entity
            var droneEntities = droneEntityGroup.GetAllEntities();
            foreach (var v in droneEntities) {
                var drone = ((UnityGameFramework.Runtime.Entity)v).Logic as Drone;
                drone.ShowOrHideDanceID(isOn);
            }
        }

        private void RefreshDayNightPanel()
        {
            // Acts only on the frame the left button goes down while the panel is visible.
            if (!m_DayNightPanel.gameObject.activeSelf || !Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }
            int clickedHashCode = InputUtility.GetClickedGameObjectHashCode();
            int dayNightButtonHashCode = m_DayNightButton.gameObject.GetHashCode();
            // A click on the day/night button is left to OnDayNightButtonClickEvent, which toggles
            // the panel itself.
            if (clickedHashCode == dayNightButtonHashCode)
            {
                return;
            }

            int panelHashCode = m_DayNightPanel.gameObject.GetHashCode();
            bool checkChildren = InputUtility.CheckClickedIsChildren(m_DayNightPanel.gameObject, clickedHashCode);
            // A click outside the panel and all of its children closes it.
            if (clickedHashCode != panelHashCode && !checkChildren)
            {
                ShowOrHideDayNightPanel(false);
            }
        }

        /// <summary>
        /// 漫游
        /// </summary>
        private void OnRoamViewButtonClickEvent()
        {
            // Index 0 matches the roaming slot in m_ViewModes.
            SwapButtonText(0, m_RoamingViewButton);
        }

        /// <summary>
        /// 追随
        /// </summary>
        private void OnTrackingViewButtonClickEvent()
        {
            SwapButtonText(1, m_TrackingViewButton);
        }

        /// <summary>
        /// 俯视
        /// </summary>
        private void OnTopViewButtonClickEvent()
        {
            SwapButtonText(2, m_TopViewButton);
        }

        /// <summary>
        /// 默认视角
        /// </summary>
        private void OnDefaultViewButtonClickEvent()
        {
            SwapButtonText(3, m_DefaultViewButton);
        }

        /// <summary>
        /// 交换按钮的文本
        /// </summary>
        /// <param name="index"></param>
        /// <param name="clickedButton"></param>
        private void SwapButtonText(int index, Button clickedButton)
        {
            // 默认视角
            if (clickedButton.GetHashCode() == m_DefaultViewButton.GetHashCode())
            {
                ShowOrHideViewButtonsPanel(!m_ViewButtonsPanel.gameObject.activeSelf);
                return;
            }

            // 记录视角
            int newIndex = m_ViewModes.Length - 1;
            ViewMode cache = m_ViewModes[index];
            m_ViewModes[index] = m_ViewModes[newIndex];
            m_ViewModes[newIndex] = cache;

            // 交换视角
            m_SimulationModule.UpdateViewMode(cache);

            var defaultText = m_DefaultViewButton.GetComponentInChildren<Text>();
            var clickedText = clickedButton.GetComponentInChildren<Text>();
            (defaultText.text, clickedText.text) = (clickedText.text, defaultText.text);
            ShowOrHideViewButtonsPanel(false);
        }

        /// <summary>
        /// 初始化视角面板
        /// </summary>
        private void InitViewButtonsPanel()
        {
            ShowOrHideViewButtonsPanel(false);
            m_ViewModes[0] = ViewMode.Roaming;
            m_ViewModes[1] = ViewMode.Tracking;
            m_ViewModes[2] = ViewMode.TopView;
            m_ViewModes[3] = ViewMode.Default;
            m_RoamingViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30214");
            m_TrackingViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30215");
            m_TopViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30217");
            m_DefaultViewButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30213");
        }

        /// <summary>
        /// 更新视角按钮面板
        /// </summary>
        private void UpdateViewButtonsPanel()
        {
            // Clicks on the panel or on any of the view buttons are ignored here so their own
            // handlers run. Any other left click closes the list.
            if (!m_ViewButtonsPanel.gameObject.activeSelf || !Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }

            int clickedHashCode = InputUtility.GetClickedGameObjectHashCode();
            int viewPanelHashCode = m_ViewButtonsPanel.gameObject.GetHashCode();
            int defaultButtonHashCode = m_DefaultViewButton.gameObject.GetHashCode();
            int roamingButtonHashCode = m_RoamingViewButton.gameObject.GetHashCode();
            int trackingButtonHashCode = m_TrackingViewButton.gameObject.GetHashCode();
            int topViewButtonHashCode = m_TopViewButton.gameObject.GetHashCode();
            if (clickedHashCode == viewPanelHashCode || clickedHashCode == defaultButtonHashCode ||
                clickedHashCode == roamingButtonHashCode || clickedHashCode == trackingButtonHashCode ||
                clickedHashCode == topViewButtonHashCode)
            {
                return;
            }
            ShowOrHideViewButtonsPanel(false);
        }

        /// <summary>
        /// 显示或隐藏视角按钮面板
        /// </summary>
        /// <param name="active"></param>
        private void ShowOrHideViewButtonsPanel(bool active)
        {
            m_ViewButtonsPanel.gameObject.SetActive(active);
        }
    }
}
