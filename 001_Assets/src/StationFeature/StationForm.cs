/*
 * Screen for setting up and calibrating a UWB base station set. Every frame it checks whether the
 * stations are online (or developer mode is on) and switches between the connection guide group
 * and the operation group. It also redraws the eight placement slots and the distance labels from
 * StationModule data. The capacity dropdown (4, 6 or 8) picks which slots are active and, when
 * online, sends a capacity request. Calibration goes through three panel states: checks on the
 * calibrate button, a prompt, and on confirm a height write followed by a race between the
 * calibration result and a position message. Two cancellation sources hold the pending requests;
 * close cancels both.
 */
using Cysharp.Threading.Tasks;
using GameFramework.Event;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
namespace GameMain
{
    public class StationForm : UGuiForm
    {
        private StationModule StationModule => GameEntry.StationModule;
        private ProcedureMain m_ProcedureMain;
        [SerializeField] private Button m_ReturnButton;       //返回按钮	
                                                              //第一次进入界面时按钮
        [SerializeField][Tooltip("基站WiFi")] private Button m_StationWiFiButton;
        [SerializeField][Tooltip("基站设置")] private Button m_StationSetUpButton;
        //基站设置流程页
        [Header("连接指引和基站组")]
        [SerializeField] private RectTransform m_EmptyGroup;
        [SerializeField][Tooltip("如何修改路由器WiFi")] private Button m_HelpButton;
        [SerializeField][Tooltip("下一步")] private Button m_NextButton;
        [SerializeField] private RectTransform m_OperateGroup;
        [Header("基站信息")]
        [SerializeField] private Dropdown m_StationCapacityDropdown;
        /// <summary>
        /// Reset to 4 on each open. It is checked against the reported station count before
        /// calibration and sent as the station count in the height request.
        /// </summary>
        private int m_StationCapacity = 4;
        /// <summary>
        /// Indices of the eight placement slots shown for the current capacity. It is cleared to
        /// null on close and rebuilt on open.
        /// </summary>
        private byte[] m_ActiveStations;
        /// <summary>
        /// Replaced on every dropdown change. The previous source is cancelled first, so only the
        /// latest capacity request is still awaited.
        /// </summary>
        private CancellationTokenSource m_ChangeCapacitySource;
        [SerializeField] private InputField m_StationHeightInputField;
        [Header("基站摆放图")]
        [SerializeField] private Image m_StationPlacementImage;
        [SerializeField][Tooltip("4、6、8基站摆放图标")] private Sprite[] m_StationPlacementSprite;
        [SerializeField][Tooltip("基站父物体")] private RectTransform[] m_StationRectTransforms;
        [SerializeField][Tooltip("基站图标")] private Image[] m_StationIconImages;
        [SerializeField][Tooltip("基站高亮、灰色图标")] private Sprite[] m_StationIconSprite;
        [SerializeField][Tooltip("基站编号")] private Text[] m_StationIDTexts;
        [SerializeField][Tooltip("基站电量图")] private Image[] m_StationPowerImages;
        [SerializeField][Tooltip("基站电量值")] private Text[] m_StationPowerTexts;
        [SerializeField][Space(5f)][Tooltip("基站间距")] private RectTransform[] m_StationDistanceRects;
        /// <summary>
        /// Points at the Text labels of the one distance group made active by
        /// RefreshStationDistanceTexts. RefreshStationForm writes them every frame.
        /// </summary>
        private Text[] m_StationDistanceTexts;
        [Header("基站广播")]
        [SerializeField] private Button m_StationSwitchButton;
        [SerializeField] private Sprite m_SwitchOnSprite;
        [SerializeField] private Sprite m_SwitchOffSprite;
        /// <summary>
        /// Mirrors only the sprite state of the broadcast button; each click flips it.
        /// </summary>
        private bool m_StationSwitchOff;
        [Header("基站标定")]
        [SerializeField] private Button m_CalibrateButton;
        [SerializeField] private RectTransform m_StationCalibratePanel;
        /// <summary>
        /// Created when calibration starts. The cancel button, OnClose and the finally block in
        /// StartStationCalibrate each cancel it and set it to null.
        /// </summary>
        private CancellationTokenSource m_CalibrateSource;
        [SerializeField][Space(5f)][Tooltip("基站标定面板")] private Text m_CalibrateTipsText;
        [SerializeField] private Image m_CalibrateLoadingImg;
        [SerializeField] private Button m_CalibrateConfirmButton;
        [SerializeField] private Button m_CalibrateCancelButton;
        [Header("标定指引")]
        [SerializeField] private Button m_GuidelineButton;
        [SerializeField] private RectTransform m_GuidelinePanel;
        [SerializeField] private Button m_CloseGuidelinePanelButton;
        /// <summary>
        /// 最长间隔
        /// </summary>
        private TimeSpan longesttime = TimeSpan.Zero;
        [Header("基站航向角")]
        [SerializeField] private Button m_CourseButton;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Handlers are attached here rather than in OnOpen, so reopening the form does not add
            // them again.
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_ProcedureMain = userData as ProcedureMain;
            // Without a ProcedureMain the UI setup below is skipped. The course button later
            // passes m_ProcedureMain on to OpenAngleForm.
            if (m_ProcedureMain == null)
            {
                Log.Warning("ProcedureMain is invalid when open StationForm.");

                return;
            }
            #region 初始化UI数据
            // Index 0 matches the default capacity of 4 set just after.
            RefreshStationDistanceTexts(0);
            CreateStationCapacityDropdownOptions();
            m_StationHeightInputField.text = $"{StationModule.StationHeight}";
            RefreshStationSwitchButtonSprite(false);
            // Status 0 starts the form with the calibration panel hidden.
            ShowOrHideStationCalibratePanel(0);
            OnCloseGuidelinesPanelButtonClickEvent();
            #endregion
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Both steps poll StationModule every frame instead of reacting to events, so the
            // screen follows state changes made elsewhere.
            RefreshStationForm();
            UpdateStationStatus();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Cancelling stops pending capacity and calibration awaits from finishing after the
            // form has closed.
            m_ChangeCapacitySource?.Cancel();
            m_ChangeCapacitySource = null;
            m_CalibrateSource?.Cancel();
            m_CalibrateSource = null;
            m_ProcedureMain = null;
            m_ActiveStations = null;
            ShowOrHideStationCalibratePanel(0);
            OnCloseGuidelinesPanelButtonClickEvent();
        }
        private void OnGUI()
        {
            // A default DateTime means no heartbeat has arrived yet, so only the longest-gap and
            // state labels are drawn.
            if (StationModule.LastUwbTime != default(DateTime))
            {
                var interval = DateTime.Now - StationModule.LastUwbTime;
                if (interval > longesttime)
                {
                    longesttime = interval;
                }
                // Shown in seconds with two decimals; for example, 2350 ms becomes 2.35s.
                GUI.Label(new Rect(10, 150, 200, 40), $"心跳间隔:{interval.TotalMilliseconds / 1000:F2}s");

            }

            GUI.Label(new Rect(10, 200, 200, 40), $"间隔最长:{longesttime.TotalMilliseconds / 1000:F2}s");
            GUI.Label(new Rect(10, 250, 200, 40), $"监听状态:{StationModule.UwbState}");
        }

        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_StationWiFiButton.onClick.AddListener(OnStationWiFiButtonClickEvent);
            m_StationSetUpButton.onClick.AddListener(OnStationSetUpButtonClickEvent);
            m_HelpButton.onClick.AddListener(OnHelpButtonClickEvent);
            m_NextButton.onClick.AddListener(OnNextButtonClickEvent);
            m_StationHeightInputField.onEndEdit.AddListener(OnStationHeightInputFieldEndEdit);
            m_StationSwitchButton.onClick.AddListener(OnStationSwitchButtonClickEvent);
            m_CalibrateButton.onClick.AddListener(OnCalibrateButtonClickEvent);
            m_GuidelineButton.onClick.AddListener(OnGuidelineButtonClickEvent);
            m_CloseGuidelinePanelButton.onClick.AddListener(OnCloseGuidelinesPanelButtonClickEvent);
            m_CourseButton.onClick.AddListener(OnCourseButtonClickEvent);
            m_CalibrateCancelButton.onClick.AddListener(OnCalibrateCancelButtonClickEvent);
            m_CalibrateConfirmButton.onClick.AddListener(OnCalibrateConfirmButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true);
        }
        private void OnStationWiFiButtonClickEvent()
        {
            UIExtension.OpenUIForm(GameEntry.UI, UIFormId.StationWiFiForm);
        }
        private void OnStationSetUpButtonClickEvent()
        {
            // Developer mode skips the online check but not the in-flight check below.
            if (!GameEntry.StationModule.IsStationOnline && !GameEntry.DroneMgr.DeveloperMode)
            {
                var tips = GameEntry.Localization.GetString("63031");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                return;
            }
            if (GameEntry.DroneMgr.PilotInFlight(true))
            {
                var tips = GameEntry.Localization.GetString("63037");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                return;
            }
            UIExtension.OpenUIForm(GameEntry.UI, UIFormId.StationSetUpForm);
        }
        private void OnHelpButtonClickEvent()
        {
            // Opens a fixed external help page through URLUtility.
            URLUtility.OpenURL("https://jingyan.baidu.com/article/48a42057416c54a9242504e1.html");
        }
        private void OnNextButtonClickEvent()
        {
            UIExtension.OpenUIForm(GameEntry.UI, UIFormId.StationWiFiForm);
        }
        private void OnStationHeightInputFieldEndEdit(string value)
        {
            if (float.TryParse(value, out var height))
            {
                // Out-of-range values are clamped to 0.3–2: "5" becomes 2 and "0.1" becomes 0.3.
                // Text that does not parse leaves the stored height unchanged.
                StationModule.StationHeight = Mathf.Clamp(height, 0.3f, 2f);
            }
            // The field is always rewritten from the stored value, so rejected or clamped input is
            // replaced by what was kept.
            m_StationHeightInputField.text = $"{StationModule.StationHeight}";
        }
        private void OnStationSwitchButtonClickEvent()
        {
            RefreshStationSwitchButtonSprite(!m_StationSwitchOff);
        }
        private void OnCalibrateButtonClickEvent()
        {
            StationMessage.UWBStationInfo[] stationInfos;
            if (!GameEntry.StationModule.IsStationOnline)
            {
                var tips = GameEntry.Localization.GetString("63202");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                return;
            }
            stationInfos = StationModule.UWBSystemInfos.StationInfos;
            // The reported station count must equal the dropdown choice. For example, choosing 6
            // while 4 are reported shows the tip formatted with 6.
            if (stationInfos == null || m_StationCapacity != stationInfos.Length)
            {
                var tips = string.Format(GameEntry.Localization.GetString("63035"), m_StationCapacity);
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                return;
            }
            if (GameEntry.DroneMgr.PilotInFlight(true))
            {
                var tips = GameEntry.Localization.GetString("63036");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                return;
            }
            // Status 1 only shows the prompt; calibration itself starts from the confirm button.
            ShowOrHideStationCalibratePanel(1);
        }
        private void OnCalibrateCancelButtonClickEvent()
        {
            ShowOrHideStationCalibratePanel(0);
            m_CalibrateSource?.Cancel();
            m_CalibrateSource = null;
        }
        private void OnCalibrateConfirmButtonClickEvent()
        {
            StartStationCalibrate();
        }
        private void OnGuidelineButtonClickEvent()
        {
            m_GuidelinePanel.gameObject.SetActive(true);
        }
        private void OnCloseGuidelinesPanelButtonClickEvent()
        {
            m_GuidelinePanel.gameObject.SetActive(false);
        }
        private void OnCourseButtonClickEvent()//基站航向角
        {
            if (GameEntry.DroneMgr.PilotInFlight(true))
            {
                var tips = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                return;
            }

            // ProcedureMain is passed on as the new form's userData.
            UIExtension.OpenUIForm(GameEntry.UI, UIFormId.OpenAngleForm, m_ProcedureMain);
        }

        #region UI methods

        private void CreateStationCapacityDropdownOptions()
        {
            m_StationCapacity = 4;
            // Matches capacity 4 so that UpdateStationStatus has slots to show before any dropdown
            // change.
            m_ActiveStations = new byte[] { 0, 1, 2, 3 };
            //清空
            m_StationCapacityDropdown.ClearOptions();
            //数据源：4，6，8
            var stationCapacities = new int[] { 4, 6, 8 };
            //添加数据显示
            for (int i = 0; i < stationCapacities.Length; i++)
            {
                Dropdown.OptionData data = new Dropdown.OptionData($"{stationCapacities[i]}");
                m_StationCapacityDropdown.options.Add(data);
            }
            //设置 Dropdown 第一个显示值
            m_StationCapacityDropdown.captionText.text = $"{stationCapacities[0]}";
            //设置 Dropdown 初始显示值为第一个值
            m_StationCapacityDropdown.value = 0;
            // This method runs on every open, so old handlers are removed to avoid running the
            // change logic more than once per selection.
            m_StationCapacityDropdown.onValueChanged.RemoveAllListeners();
            //添加输入改变事件
            m_StationCapacityDropdown.onValueChanged.AddListener(async dropDownIndex =>
            {
                // The dropdown index maps to a capacity: 0 gives 4, 1 gives 6, 2 gives 8.
                m_StationCapacity = stationCapacities[dropDownIndex];
                byte[] activeStations;
                switch (m_StationCapacity)
                {
                    case 4:
                        activeStations = new byte[] { 0, 1, 2, 3 };
                        break;
                    case 6:
                        // The six-station layout uses slots 0, 1, 2, 3, 5 and 7, leaving slots 4
                        // and 6 hidden.
                        activeStations = new byte[] { 0, 1, 2, 3, 5, 7 };
                        break;
                    case 8:
                        activeStations = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 };
                        break;
                    default:
                        activeStations = new byte[] { 0, 1, 2, 3 };
                        break;
                }
                m_ActiveStations = activeStations;
                // The same dropdown index picks which distance group is shown.
                RefreshStationDistanceTexts(dropDownIndex);
                // The previous request is cancelled before the online check, so it stops even when
                // the new choice is only applied locally.
                m_ChangeCapacitySource?.Cancel();
                m_ChangeCapacitySource = new CancellationTokenSource();
                // When offline, only the local slot layout and labels change; no request is sent.
                if (!StationModule.IsStationOnline) return;
                var request = new StationMessage.StationCapicity(m_StationCapacity);
                var response = await StationModule.LoopPollMsg<StationMessage.StationCapicityResponse, StationMessage.StationCapicity>(request, m_ChangeCapacitySource.Token);
                // A Result of 1 selects one tip; any other value selects the other.
                var tips = response.Result == 1 ? GameEntry.Localization.GetString("90048") : GameEntry.Localization.GetString("90047");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
            });
        }

        private void RefreshStationDistanceTexts(int dropDownIndex)
        {
            // Out of range, nothing changes and m_StationDistanceTexts keeps pointing at the
            // previously active group.
            if (m_StationDistanceRects == null || dropDownIndex >= m_StationDistanceRects.Length)
            {
                Debug.LogError($"基站间距数组为空或下拉框选项下标值大于等于基站间距数组长度! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            for (int i = 0; i < m_StationDistanceRects.Length; i++)
            {
                if (dropDownIndex == i)
                {
                    m_StationDistanceRects[i].gameObject.SetActive(true);
                    // Only the group at dropDownIndex is active, so its Text children become the
                    // labels filled every frame.
                    m_StationDistanceTexts = m_StationDistanceRects[i].GetComponentsInChildren<Text>();
                }
                else
                {
                    m_StationDistanceRects[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Status 0 hides the panel; 1 shows the prompt with both buttons; 2 shows the loading
        /// image, centres the cancel button and hides confirm. Any other value changes nothing.
        /// </summary>
        private void ShowOrHideStationCalibratePanel(byte status)
        {
            var btn1RectTransform = m_CalibrateCancelButton.transform as RectTransform;
            var btn2RectTransform = m_CalibrateConfirmButton.transform as RectTransform;
            switch (status)
            {
                case 0:
                    m_StationCalibratePanel.gameObject.SetActive(false);
                    m_CalibrateLoadingImg.gameObject.SetActive(false);
                    // The prompt is re-formatted each time, so it shows the current station
                    // height.
                    m_CalibrateTipsText.text = string.Format(GameEntry.Localization.GetString("63016"), StationModule.StationHeight);
                    btn1RectTransform.anchoredPosition = new Vector2(-140, -140f);
                    btn2RectTransform.anchoredPosition = new Vector2(140, -140f);
                    btn2RectTransform.gameObject.SetActive(true);
                    break;
                case 1:
                    m_StationCalibratePanel.gameObject.SetActive(true);
                    m_CalibrateLoadingImg.gameObject.SetActive(false);
                    m_CalibrateTipsText.text = string.Format(GameEntry.Localization.GetString("63016"), StationModule.StationHeight);
                    btn1RectTransform.anchoredPosition = new Vector2(-140, -140f);
                    btn2RectTransform.anchoredPosition = new Vector2(140, -140f);
                    btn2RectTransform.gameObject.SetActive(true);
                    break;
                case 2:
                    m_StationCalibratePanel.gameObject.SetActive(true);
                    m_CalibrateLoadingImg.gameObject.SetActive(true);
                    m_CalibrateTipsText.text = GameEntry.Localization.GetString("63034");
                    btn1RectTransform.anchoredPosition = new Vector2(0, -140f);
                    btn2RectTransform.anchoredPosition = new Vector2(140, -140f);
                    btn2RectTransform.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }
        private async void StartStationCalibrate()
        {

            // The panel switches to its in-progress state before any request is awaited.
            ShowOrHideStationCalibratePanel(2);
            m_CalibrateSource = new CancellationTokenSource();
            var tenSeconds = TimeSpan.FromSeconds(10);
            try
            {
                // First step: write the same height to every station. Any response other than 1
                // ends the attempt.
                var response = await CalibrateHeight((byte)m_StationCapacity, StationModule.StationHeight, m_CalibrateSource.Token);
                if (response.Response != 1)
                {
                    var tips = GameEntry.Localization.GetString("63025");
                    GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                    return;
                }
                {
                    var tips = GameEntry.Localization.GetString("63026");
                    GameEntry.ShowMessageMgr.ShowBlackTip(tips);
                    UniTask<string>[] uniTasks = new UniTask<string>[2];
                    uniTasks[0] = WaitForStationCalibrateResponse(m_CalibrateSource.Token);
                    // Only the position wait has the ten-second timeout. WhenAny completes with
                    // whichever task finishes first, and the finally block's Cancel then stops the
                    // other one.
                    uniTasks[1] = WaitForStationPosition(m_CalibrateSource.Token).Timeout(tenSeconds);
                    var (winIndex, result) = await UniTask.WhenAny(uniTasks);
                    Debug.Log(($"stop when {winIndex}"));
                    GameEntry.ShowMessageMgr.ShowBlackTip(result);
                }
            }
            catch (Exception exp)
            {
                // Any exception from the awaited steps shows the failure tip; the finally block
                // still resets the panel.
                Debug.LogError(exp);
                var tips = GameEntry.Localization.GetString("63027");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips);
            }
            finally
            {
                // The null-conditional covers the case where the cancel button already cancelled
                // and cleared the source.
                m_CalibrateSource?.Cancel();
                m_CalibrateSource = null;
                ShowOrHideStationCalibratePanel(0);
            }
        }

        private async UniTask<StationMessage.StationHeightResponse> CalibrateHeight(byte stationNumber, float height, CancellationToken token, int cnt = 0)
        {
            // Converts metres to millimetres as a short: 1.2 gives 1200, and the clamped 0.3–2
            // range gives 300–2000.
            short uwbHeight = (short)(height * 1000);
            // One entry per station, all equal. For example, 4 stations at 1.2 m give {1200, 1200,
            // 1200, 1200}.
            var stationHeights = new short[stationNumber];
            for (int idx = 0; idx < stationNumber; idx++)
            {
                stationHeights[idx] = uwbHeight;
            }
            var request = new StationMessage.StationHeight(stationNumber, stationHeights);
            // cnt is passed straight to LoopPollMsg; callers here leave it at 0.
            var response = await StationModule.LoopPollMsg<StationMessage.StationHeightResponse, StationMessage.StationHeight>(request, token, cnt);
            return response;
        }
        private async UniTask<string> WaitForStationCalibrateResponse(CancellationToken token)
        {
            var request = new StationMessage.StationCalibrate(0);
            var response = await StationModule.LoopPollMsg<StationMessage.StationCalibrateResponse, StationMessage.StationCalibrate>(request, token);
            // Only a Result of 1 counts as success; 0 and every other value give the same failure
            // tip.
            var tips = response.Result switch
            {
                0 => GameEntry.Localization.GetString("63027"),
                1 => GameEntry.Localization.GetString("63028"),
                _ => GameEntry.Localization.GetString("63027"),
            };
            // The stored calibration flag follows this result, so a failure response marks the
            // stations as not calibrated.
            StationModule.SetStationCalibrated(response.Result == 1);
            Debug.Log("基站" + tips);
            return tips;
        }
        private async UniTask<string> WaitForStationPosition(CancellationToken token)
        {
            Debug.Log($"标定坐标获得成功");
            // Any UWBPositionInfoResponse that arrives is treated as success; its contents are not
            // read.
            var result = await StationModule.GetMessage<StationMessage.UWBPositionInfoResponse>(token);
            StationModule.SetStationCalibrated(true);
            var tips = GameEntry.Localization.GetString("63028");
            return tips;
        }
        /// <summary>
        /// 刷新基站界面
        /// </summary>
        private void RefreshStationForm()
        {
            // Developer mode lays the screen out as if the stations were online.
            var isOnline = StationModule.IsStationOnline || GameEntry.DroneMgr.DeveloperMode;
            var isGroupActive = !isOnline;
            // Each SetActive call is made only when the state actually differs, which avoids
            // toggling objects every frame.
            if (m_EmptyGroup.gameObject.activeSelf != isGroupActive)
            {
                m_EmptyGroup.gameObject.SetActive(isGroupActive);
            }
            if (m_OperateGroup.gameObject.activeSelf != isOnline)
            {
                m_OperateGroup.gameObject.SetActive(isOnline);
            }
            if (m_StationWiFiButton.gameObject.activeSelf != isOnline)
            {
                m_StationWiFiButton.gameObject.SetActive(isOnline);
            }
            if (m_StationSetUpButton.gameObject.activeSelf != isOnline)
            {
                m_StationSetUpButton.gameObject.SetActive(isOnline);
            }
            var distances = StationModule.GetDistanceBetweenStations(m_StationCapacity);
            for (int i = 0; m_StationDistanceTexts != null && i < m_StationDistanceTexts.Length; ++i)
            {
                // Labels beyond the returned distances are cleared. A distance of 3.456 shows as
                // "3.46m".
                m_StationDistanceTexts[i].text = (distances == null || i >= distances.Length) ? null : $"{distances[i]:F2}m";
            }
        }
        /// <summary>
        /// 刷新基站信息
        /// </summary>
        private void UpdateStationStatus()
        {
            var sysInfo = StationModule.UWBSystemInfos;
            #region 基站摆放图标刷新
            // Any capacity other than 4, 6 or 8 falls back to the four-station placement image.
            m_StationPlacementImage.overrideSprite = m_StationCapacity switch
            {
                4 => m_StationPlacementSprite[0],
                6 => m_StationPlacementSprite[1],
                8 => m_StationPlacementSprite[2],
                _ => m_StationPlacementSprite[0],
            };
            #endregion
            int idx = 0;
            // Active slots past the reported station count are drawn with status 0, which means
            // offline with empty battery.
            int cappicity = sysInfo.StationInfos.Length;
            byte status = 0;
            // The eight slots are fixed; idx counts active slots in order, so the nth active slot
            // shows the nth reported station. With capacity 6, slot 5 is the fifth active slot and
            // reads station index 4.
            for (int i = 0; i < 8; i++)
            {
                var res = Array.FindIndex(m_ActiveStations, value => value == i);
                bool active = (res >= 0);
                m_StationRectTransforms[i].gameObject.SetActive(active);
                if (active && StationModule.IsStationOnline)
                {
                    if (idx >= cappicity)
                    {
                        status = 0;
                    }
                    else
                    {
                        status = sysInfo.StationInfos[idx].Status;
                    }
                    // The status byte's top bit is the online flag. For example, 208 (0b1101_0000)
                    // is online with a battery of 80, giving a fill of 0.8.
                    bool isOnline = ((status >> 7) & 1) == 1;
                    //去掉最高位在线标志后为电池电量[0-100]%
                    var battery = Mathf.Clamp(status & (0b0111_1111), 0, 100);
                    var batteryPersentage = (float)battery / 100;
                    m_StationIconImages[i].overrideSprite = isOnline ? m_StationIconSprite[0] : m_StationIconSprite[1];
                    // The label shows the station's position in the reported list, not the slot
                    // number.
                    m_StationIDTexts[i].text = $"{idx}";
                    m_StationPowerImages[i].fillAmount = isOnline ? batteryPersentage : 0;
                    m_StationPowerTexts[i].text = isOnline ? $"{battery}" : "0";
                    idx++;
                }
                else
                {
                    // Inactive slots, and every slot while the stations are offline, show the grey
                    // icon and zero battery.
                    m_StationIconImages[i].overrideSprite = m_StationIconSprite[1];
                    m_StationIDTexts[i].text = "0";
                    m_StationPowerImages[i].fillAmount = 0;
                    m_StationPowerTexts[i].text = "0";

                }
            }
        }

        private void RefreshStationSwitchButtonSprite(bool switchOff)
        {
            m_StationSwitchOff = switchOff;
            // Only the flag and the sprite change here; no message is sent to the stations.
            m_StationSwitchButton.image.overrideSprite = switchOff ? m_SwitchOffSprite : m_SwitchOnSprite;
        }
        #endregion
    }
}
