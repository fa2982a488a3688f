/*
 * Runs a settings panel for the video feed, on-screen overlays, link options and developer tools.
 * Awake wires every button, the slider and the input fields to handlers once. InitVideoPanel loads
 * the saved values into state fields and button visuals and decides which groups are shown.
 * OnUpdateVideoPanel keeps the transmit-power and certification groups in step with live drone
 * state. Most handlers flip or set a state field, repaint the button, store and save the value
 * under a setting key, and for link options send a command through LinkedManager, some only after
 * a confirm dialog. ShutdownVideoPanel clears the per-session references that InitVideoPanel
 * captured.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GameMain
{
    /// <summary>
    /// 画面设置界面
    /// </summary>
    public class VideoPanel : MonoBehaviour
    {
        /// <summary>
        /// Upper bound for the certification slider; InitButtonsSprite applies it to the slider and
        /// OnCertifyInputFieldEndEdit clamps typed values to it, so a typed 45 becomes 30.
        /// </summary>
        private readonly byte m_CertifySliderMaxValue = 30;
        /// <summary>
        /// The password input must match this text exactly before developer mode can be switched on
        /// outside the Windows editor.
        /// </summary>
        private readonly string m_DeveloperModePassword = "20250531";
        /// <summary>
        /// Largest gap, in seconds, between m_LastPressedRealtimeSinceStartup and a tap on
        /// m_MultipleButton that still counts as part of a run; a longer gap resets the counter to
        /// 0.
        /// </summary>
        private readonly float m_MaxIntervalTime = 0.5f;
        /// <summary>
        /// Tap count at which OnMultipleButtonClickEvent reveals the developer group. Once the
        /// count reaches it, the next tap resets the counter instead.
        /// </summary>
        private readonly byte m_MaxPressedTime = 5;
        /// <summary>
        /// Looked up through the drone manager on every access rather than cached, so each command
        /// goes to whatever LinkedManager is current at the time.
        /// </summary>
        private LinkedManager LinkedManager
        {
            get
            {
                return GameEntry.DroneMgr.LinkedManager;
            }
        }

        /// <summary>
        /// Both toggle sprites are used by UpdateToggleButtonSprite, and both selection sprites are
        /// used by UpdateSelectedButtonSprite.
        /// </summary>
        [SerializeField]
        private Sprite m_ToggleOnSprite = null;

        [SerializeField]
        private Sprite m_ToggleOffSprite = null;

        [Space(3), SerializeField]
        private Sprite m_UnSelectedSprite = null;

        [SerializeField]
        private Sprite m_SelectedSprite = null;

        [Header("显示/隐藏血量"), SerializeField]
        private Button m_HpButton = null;
        /// <summary>
        /// Each bool or int state field below mirrors one persisted setting. It is loaded in
        /// InitButtonsSprite and written back by its click handler.
        /// </summary>
        private bool m_ShowHpVolume;

        [Header("显示/隐藏准星"), SerializeField]
        private RectTransform m_CrossGroup = null;

        [SerializeField]
        private Button m_CrossButton = null;
        private bool m_ShowCross;

        [Header("图传画面自适应屏幕"), SerializeField]
        private Button m_ScreenMatchButton = null;
        private bool m_ScreenMatch;

        [Header("图传分辨率"), SerializeField]
        private RectTransform m_ResolutionGroup = null;

        [SerializeField]
        private Button m_LowResolutionButton = null;
        /// <summary>
        /// Cached in Awake so RefreshResolutionButtonText can relabel both resolution buttons
        /// without searching the hierarchy again.
        /// </summary>
        private Text m_LowResolutionButtonText = null;

        [SerializeField]
        private Button m_HighResolutionButton = null;
        private Text m_HighResolutionButtonText = null;
        /// <summary>
        /// True means the low-resolution button is selected. The saved default is true.
        /// </summary>
        private bool m_LowVideoResolution;

        [Header("抗闪屏干扰"), SerializeField]
        private Button m_LowFrequencyButton = null;

        [SerializeField]
        private Button m_HighFrequencyButton = null;
        /// <summary>
        /// True selects the low-frequency option. This also makes RefreshResolutionButtonText label
        /// both resolutions at 25fps instead of 30fps.
        /// </summary>
        private bool m_LowSplashFrequency;

        [Header("竞赛模式/发射功率(14dBm和17dBm)"), SerializeField]
        private RectTransform m_DBMGroup = null;

        [SerializeField]
        private Button m_DBMButton = null;
        /// <summary>
        /// True means low transmit power. The DBM toggle is painted "on" when this is false, so the
        /// button shows the high-power state.
        /// </summary>
        private bool m_LowDBM;

        [Header("翻转屏幕锁定"), SerializeField]
        private Button m_LockScreenButton = null;
        private bool m_LockScreen;

        [Header("3D图形质量"), SerializeField]
        private Button m_LowQualityButton = null;

        [SerializeField]
        private Button m_MediumQualityButton = null;

        [SerializeField]
        private Button m_HighQualityButton = null;
        /// <summary>
        /// Quality index 0, 1 or 2. It is passed straight to QualitySettings.SetQualityLevel, so it
        /// indexes the project's quality level list.
        /// </summary>
        private int m_CurrentQualitySetting;

        [Header("摄像头复位"), SerializeField]
        private Button m_ResetCameraButton = null;

        [Header("仅多人混战界面启用准星校准"), SerializeField]
        private RectTransform m_CrossCalibrateGroup = null;

        [SerializeField]
        private Button m_CalibrateButtton = null;
        /// <summary>
        /// Callback supplied by InitVideoPanel. OnCalibrateButtonClickEvent calls it after the
        /// captured form's own CalibrateCallback.
        /// </summary>
        private System.Action m_CalibrateCallback;
        /// <summary>
        /// At most one of these two is set, by ShowCrossCalibrateGroup, and both are cleared on
        /// shutdown.
        /// </summary>
        private FlightForm m_FlightForm;
        private BattleForm m_BattleForm;

        [Header("快门"), SerializeField]
        private Button m_ShutterButton = null;
        private bool m_Shutter;

        [Header("激光认证测试")]
        [SerializeField]
        private RectTransform m_CertifyGroup = null;

        [SerializeField]
        private Slider m_CertifySlider = null;

        [SerializeField]
        private InputField m_CertifyInputField = null;
        private byte m_CertifyPercent;
        private readonly byte m_CertifySliderMinValue = 0;

        [Header("开发者模式")]
        [SerializeField]
        private RectTransform m_DeveloperGroup = null;

        [SerializeField]
        private Button m_DeveloperModeButton = null;

        [SerializeField]
        private InputField m_PasswordInputField = null;
        private bool m_DeveloperMode;

        [SerializeField, Tooltip("连点5次显示开发者模式")]
        private RectTransform m_MultipleGroup = null;

        [SerializeField]
        private Button m_MultipleButton = null;
        /// <summary>
        /// Reference time for the tap counter. OnUpdateVideoPanel stamps it with the current
        /// realtime, and the reset branch of OnMultipleButtonClickEvent zeroes it.
        /// </summary>
        [SerializeField]
        private float m_LastPressedRealtimeSinceStartup;

        /// <summary>
        /// Length of the current run of quick taps on m_MultipleButton, from 0 up to
        /// m_MaxPressedTime.
        /// </summary>
        [SerializeField]
        private byte m_CurrentPressedTime;

        /// <summary>
        /// Listeners are wired before anything else so the controls respond as soon as the panel is
        /// initialised.
        /// </summary>
        private void Awake()
        {
            ButtonsAddListener();
            // GetComponentInChildren returns the first active Text under each button, which
            // RefreshResolutionButtonText later overwrites.
            m_LowResolutionButtonText = m_LowResolutionButton.GetComponentInChildren<Text>();
            m_HighResolutionButtonText = m_HighResolutionButton.GetComponentInChildren<Text>();
        }

        /// <summary>
        /// Each event is cleared of runtime listeners before its handler is added, so calling this
        /// again never attaches a handler twice.
        /// </summary>
        private void ButtonsAddListener()
        {
            m_HpButton.onClick.RemoveAllListeners();
            m_HpButton.onClick.AddListener(OnHpButtonClickEvent);

            m_CrossButton.onClick.RemoveAllListeners();
            m_CrossButton.onClick.AddListener(OnCrossButtonClickEvent);

            m_ScreenMatchButton.onClick.RemoveAllListeners();
            m_ScreenMatchButton.onClick.AddListener(OnScreenMatchButtonClickEvent);

            m_LowResolutionButton.onClick.RemoveAllListeners();
            m_LowResolutionButton.onClick.AddListener(OnLowResolutionButtonClickEvent);

            m_HighResolutionButton.onClick.RemoveAllListeners();
            m_HighResolutionButton.onClick.AddListener(OnHighResolutionButtonClickEvent);

            m_LowFrequencyButton.onClick.RemoveAllListeners();
            m_LowFrequencyButton.onClick.AddListener(OnLowFrequencyButtonClickEvent);

            m_HighFrequencyButton.onClick.RemoveAllListeners();
            m_HighFrequencyButton.onClick.AddListener(OnHighFrequencyButtonClickEvent);

            m_DBMButton.onClick.RemoveAllListeners();
            m_DBMButton.onClick.AddListener(OnDBMButtonClickEvent);

            m_LockScreenButton.onClick.RemoveAllListeners();
            m_LockScreenButton.onClick.AddListener(OnLockScreenButtonClickEvent);

            m_LowQualityButton.onClick.RemoveAllListeners();
            m_LowQualityButton.onClick.AddListener(OnLowQualityButtonClickEvent);

            m_MediumQualityButton.onClick.RemoveAllListeners();
            m_MediumQualityButton.onClick.AddListener(OnMediumQualityButtonClickEvent);

            m_HighQualityButton.onClick.RemoveAllListeners();
            m_HighQualityButton.onClick.AddListener(OnHighQualityButtonClickEvent);

            m_ResetCameraButton.onClick.RemoveAllListeners();
            m_ResetCameraButton.onClick.AddListener(OnResetCameraButtonClickEvent);

            m_CalibrateButtton.onClick.RemoveAllListeners();
            m_CalibrateButtton.onClick.AddListener(OnCalibrateButtonClickEvent);

            m_ShutterButton.onClick.RemoveAllListeners();
            m_ShutterButton.onClick.AddListener(OnShutterButtonClickEvent);

            // The slider gets two hooks. onValueChanged only mirrors the value into the input
            // field while dragging, and the PointerUp trigger saves it and sends it to the link
            // when the drag is released.
            m_CertifySlider.RemoveAllEventTriggerEvent(EventTriggerType.PointerUp);
            m_CertifySlider.AddEventTriggerEvent(EventTriggerType.PointerUp, OnCertifySliderPointerUp);
            m_CertifySlider.onValueChanged.RemoveAllListeners();
            m_CertifySlider.onValueChanged.AddListener(OnCertifySliderValueChanged);

            m_CertifyInputField.onEndEdit.RemoveAllListeners();
            m_CertifyInputField.onEndEdit.AddListener(OnCertifyInputFieldEndEdit);

            m_DeveloperModeButton.onClick.RemoveAllListeners();
            m_DeveloperModeButton.onClick.AddListener(OnDeveloperModeButtonClickEvent);

            m_MultipleButton.onClick.RemoveAllListeners();
            m_MultipleButton.onClick.AddListener(OnMultipleButtonClickEvent);
        }

        /// <summary>
        /// Call this before showing the panel. It reloads every control from saved settings, stores
        /// the calibrate callback, and sets group visibility from the app mode, device performance
        /// and which forms are loaded.
        /// </summary>
        public void InitVideoPanel(System.Action calibrateCallback)
        {
            InitButtonsSprite();
            this.m_CalibrateCallback = calibrateCallback;

            AppMode mode = GameEntry.DroneMgr.CurrentAppMode;
            // The crosshair toggle is shown only in AppMode.Battle, and the resolution choice only
            // in AppMode.Other.
            bool crossGroupActive = (mode == AppMode.Battle);
            m_CrossGroup.gameObject.SetActive(crossGroupActive);
            bool showResolution = (mode == AppMode.Other);
            m_ResolutionGroup.gameObject.SetActive(showResolution);

            DevicePerformanceLevel level = DevicePerformanceUtility.GetDevicePerformanceLevel();
            // Quality buttons are enabled up to the device's level. Low enables only low, Medium
            // enables low and medium, High enables all three. Any other level leaves them as they
            // were. This changes only whether a button is clickable, not the stored selection.
            switch (level)
            {
                case DevicePerformanceLevel.Low:
                    m_LowQualityButton.interactable = true;
                    m_MediumQualityButton.interactable = m_HighQualityButton.interactable = false;
                    break;
                case DevicePerformanceLevel.Medium:
                    m_LowQualityButton.interactable = m_MediumQualityButton.interactable = true;
                    m_HighQualityButton.interactable = false;
                    break;
                case DevicePerformanceLevel.High:
                    m_LowQualityButton.interactable = m_MediumQualityButton.interactable = m_HighQualityButton.interactable = true;
                    break;
            }

            // The calibration group is shown only when a loaded FlightForm or BattleForm was
            // found. That scan also captures the form that calibrate clicks will reach.
            bool canCalibrate = ShowCrossCalibrateGroup();
            this.m_CrossCalibrateGroup.gameObject.SetActive(canCalibrate);
        }

        /// <summary>
        /// Meant to be called repeatedly while the panel is open. It refreshes the resolution
        /// labels and makes group visibility and the low-power flag follow the linked plane,
        /// touching GameObjects only when their active state differs.
        /// </summary>
        public void OnUpdateVideoPanel()
        {
            // Stamping the current time here gives the developer tap counter a fresh reference
            // point whenever the panel updates.
            m_LastPressedRealtimeSinceStartup = Time.realtimeSinceStartup;
            RefreshResolutionButtonText();
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            bool simulator = linkedPlane == null;
            // The power group shows with no linked plane (simulator). With a linked plane, it
            // shows only when the plane's WiFiMode is neither DedicatedLine nor ImageTransfer.
            bool activeDBMGroup = linkedPlane != null && linkedPlane.WiFiMode != (byte)Calrobex.WiFiMode.DedicatedLine && linkedPlane.WiFiMode != (byte)Calrobex.WiFiMode.ImageTransfer;
            bool active = simulator || activeDBMGroup;
            if (m_DBMGroup.gameObject.activeSelf != active)
            {
                m_DBMGroup.gameObject.SetActive(active);
            }

            if (activeDBMGroup)
            {
                // Power is read back from the device, where WiFiPower 0 counts as low. The setting
                // is rewritten only when it differs from m_LowDBM, so the panel follows changes
                // made elsewhere without saving every call.
                bool lowDBM = linkedPlane.NetDevice.WiFiPower == 0;
                if (m_LowDBM != lowDBM)
                {
                    m_LowDBM = lowDBM;
                    UpdateToggleButtonSprite(m_DBMButton, !m_LowDBM);
                    GameEntry.Setting.SetBool("DBM", m_LowDBM);
                    GameEntry.Setting.Save();
                }
            }

            // The laser certification group follows the drone manager's developer flag, not this
            // panel's field, so it also reflects changes made outside this panel.
            bool isOpenDeveloperGroup = GameEntry.DroneMgr.DeveloperMode;
            if (m_CertifyGroup.gameObject.activeSelf != isOpenDeveloperGroup)
            {
                m_CertifyGroup.gameObject.SetActive(isOpenDeveloperGroup);
            }
        }

        /// <summary>
        /// Resets the tap counter and drops the callback and form references. Until InitVideoPanel
        /// runs again, a calibrate click does nothing.
        /// </summary>
        public void ShutdownVideoPanel()
        {
            m_CurrentPressedTime = 0;
            m_CalibrateCallback = null;
            m_FlightForm = null;
            m_BattleForm = null;
        }

        /// <summary>
        /// Both references are cleared first, then the loaded UI forms are scanned in order. The
        /// first form whose Logic is a FlightForm or a BattleForm is stored and the scan stops, so
        /// at most one of the two is ever set. If neither form is loaded, it returns false.
        /// </summary>
        private bool ShowCrossCalibrateGroup()
        {
            m_FlightForm = null;
            m_BattleForm = null;
            UnityGameFramework.Runtime.UIForm[] uiForms = GameEntry.UI.GetAllLoadedUIForms();
            for (int i = 0; i < uiForms.Length; i++)
            {
                if (uiForms[i].Logic is FlightForm flightForm)
                {
                    m_FlightForm = flightForm;
                    return true;
                }
                else if (uiForms[i].Logic is BattleForm battleForm)
                {
                    m_BattleForm = battleForm;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads each saved setting with its default and paints the matching controls. It only
        /// restores visuals and fields, and sends nothing to the link or to QualitySettings.
        /// </summary>
        private void InitButtonsSprite()
        {
            m_ShowHpVolume = GameEntry.Setting.GetBool("ShowHpVolume", true);
            UpdateToggleButtonSprite(m_HpButton, m_ShowHpVolume);

            m_ShowCross = GameEntry.Setting.GetBool("ShowCross", true);
            UpdateToggleButtonSprite(m_CrossButton, m_ShowCross);

            m_ScreenMatch = GameEntry.Setting.GetBool("ScreenMatch", false);
            UpdateToggleButtonSprite(m_ScreenMatchButton, m_ScreenMatch);

            // Paired buttons are painted from one bool and its negation, so exactly one of each
            // pair appears selected.
            m_LowVideoResolution = GameEntry.Setting.GetBool("VideoResolution", true);
            UpdateSelectedButtonSprite(m_LowResolutionButton, m_LowVideoResolution);
            UpdateSelectedButtonSprite(m_HighResolutionButton, !m_LowVideoResolution);

            m_LowSplashFrequency = GameEntry.Setting.GetBool("SplashFrequency", true);
            UpdateSelectedButtonSprite(m_LowFrequencyButton, m_LowSplashFrequency);
            UpdateSelectedButtonSprite(m_HighFrequencyButton, !m_LowSplashFrequency);

            m_LowDBM = GameEntry.Setting.GetBool("DBM", true);
            UpdateToggleButtonSprite(m_DBMButton, !m_LowDBM);

            m_LockScreen = GameEntry.Setting.GetBool("LockScreen", false);
            UpdateToggleButtonSprite(m_LockScreenButton, m_LockScreen);

            // A stored index outside 0 to 2 leaves all three quality buttons unselected.
            m_CurrentQualitySetting = GameEntry.Setting.GetInt("QualitySetting", 0);
            UpdateSelectedButtonSprite(m_LowQualityButton, m_CurrentQualitySetting == 0);
            UpdateSelectedButtonSprite(m_MediumQualityButton, m_CurrentQualitySetting == 1);
            UpdateSelectedButtonSprite(m_HighQualityButton, m_CurrentQualitySetting == 2);

            m_Shutter = GameEntry.Setting.GetBool("ShutterSetting", false);
            UpdateToggleButtonSprite(m_ShutterButton, m_Shutter);

            // wholeNumbers and the range are set before the value, so the saved percent is placed
            // on a 0 to 30 integer slider. Setting the value can fire onValueChanged, which
            // rewrites the input text.
            m_CertifyPercent = GameEntry.Setting.GetByte("CertifySetting", 0);
            m_CertifySlider.wholeNumbers = true;
            m_CertifySlider.minValue = this.m_CertifySliderMinValue;
            m_CertifySlider.maxValue = this.m_CertifySliderMaxValue;
            m_CertifySlider.value = m_CertifyPercent;
            m_CertifyInputField.text = string.Format("{0}", m_CertifyPercent);

            m_DeveloperMode = GameEntry.Setting.GetBool("DeveloperMode", false);
            // The developer group and the tap-to-reveal group are shown mutually exclusively,
            // according to the saved flag.
            m_DeveloperGroup.gameObject.SetActive(m_DeveloperMode);
            m_MultipleGroup.gameObject.SetActive(!m_DeveloperMode);
            m_CurrentPressedTime = 0;
            UpdateToggleButtonSprite(m_DeveloperModeButton, m_DeveloperMode);
            // The saved flag is pushed to the drone manager here, which OnUpdateVideoPanel then
            // reads to show or hide the certification group.
            GameEntry.DroneMgr.DeveloperMode = m_DeveloperMode;
            // The password entry is cleared and hidden, so every session starts with the reveal
            // step in OnDeveloperModeButtonClickEvent.
            m_PasswordInputField.text = null;
            m_PasswordInputField.gameObject.SetActive(false);
        }

        private void RefreshResolutionButtonText()
        {
            // For example, with the low frequency chosen the labels read "720/25fps" and
            // "1080/25fps"; otherwise they show 30fps.
            string fps = m_LowSplashFrequency ? "25" : "30";
            m_LowResolutionButtonText.text = "720/" + fps + "fps";
            m_HighResolutionButtonText.text = "1080/" + fps + "fps";
        }

        /// <summary>
        /// Expects exactly two Text children, inactive ones included. Otherwise it logs an error
        /// and leaves the button unchanged. When on, the first label is dimmed to half-alpha white
        /// and the second is drawn dark and opaque; off swaps the two colours.
        /// </summary>
        private void UpdateToggleButtonSprite(Button button, bool toggleOn)
        {
            Text[] temps = button.GetComponentsInChildren<Text>(true);
            if (temps == null || temps.Length != 2)
            {
                Debug.LogError(button.name + "中不存在两个Text!");
                return;
            }

            if (toggleOn)
            {
                button.image.overrideSprite = m_ToggleOnSprite;
                temps[0].color = new Color(1f, 1f, 1f, 128.0f / 255.0f);
                temps[1].color = new Color(37.0f / 255.0f, 38.0f / 255.0f, 54.0f / 255.0f, 1f);
            }
            else
            {
                button.image.overrideSprite = m_ToggleOffSprite;
                temps[0].color = new Color(37.0f / 255.0f, 38.0f / 255.0f, 54.0f / 255.0f, 1f);
                temps[1].color = new Color(1f, 1f, 1f, 128.0f / 255.0f);
            }
        }

        /// <summary>
        /// overrideSprite replaces the displayed image without changing the Image's own sprite. A
        /// button without a Text child only changes its sprite.
        /// </summary>
        private void UpdateSelectedButtonSprite(Button button, bool selected)
        {
            Text text = button.GetComponentInChildren<Text>();
            if (selected)
            {
                button.image.overrideSprite = m_SelectedSprite;
                if (text)
                {
                    text.color = new Color(0.098f, 0.102f, 0.141f, 1f);
                }
            }
            else
            {
                button.image.overrideSprite = m_UnSelectedSprite;
                if (text)
                {
                    text.color = new Color(1f, 1f, 1f, 0.5f);
                }
            }
        }

        /// <summary>
        /// Each of these toggles inverts its field, repaints, and saves at once; the setting is
        /// only stored, nothing is sent to the link.
        /// </summary>
        private void OnHpButtonClickEvent()
        {
            m_ShowHpVolume = !m_ShowHpVolume;
            UpdateToggleButtonSprite(m_HpButton, m_ShowHpVolume);

            GameEntry.Setting.SetBool("ShowHpVolume", m_ShowHpVolume);
            GameEntry.Setting.Save();
        }

        private void OnCrossButtonClickEvent()
        {
            m_ShowCross = !m_ShowCross;
            UpdateToggleButtonSprite(m_CrossButton, m_ShowCross);

            GameEntry.Setting.SetBool("ShowCross", m_ShowCross);
            GameEntry.Setting.Save();
        }

        private void OnScreenMatchButtonClickEvent()
        {
            m_ScreenMatch = !m_ScreenMatch;
            UpdateToggleButtonSprite(m_ScreenMatchButton, m_ScreenMatch);

            GameEntry.Setting.SetBool("ScreenMatch", m_ScreenMatch);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// The switch command goes to the link before the local state and setting change, using
        /// index 0 for low and 1 for high.
        /// </summary>
        private void OnLowResolutionButtonClickEvent()
        {
            LinkedManager.SwitchVideoResolution(0);

            m_LowVideoResolution = true;
            UpdateSelectedButtonSprite(m_LowResolutionButton, m_LowVideoResolution);
            UpdateSelectedButtonSprite(m_HighResolutionButton, !m_LowVideoResolution);

            GameEntry.Setting.SetBool("VideoResolution", m_LowVideoResolution);
            GameEntry.Setting.Save();
        }

        private void OnHighResolutionButtonClickEvent()
        {
            LinkedManager.SwitchVideoResolution(1);

            m_LowVideoResolution = false;
            UpdateSelectedButtonSprite(m_LowResolutionButton, m_LowVideoResolution);
            UpdateSelectedButtonSprite(m_HighResolutionButton, !m_LowVideoResolution);

            GameEntry.Setting.SetBool("VideoResolution", m_LowVideoResolution);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Clicking the option that is already active does nothing. Otherwise nothing changes until
        /// the user confirms the dialog; cancel has no handler and leaves the state as it was.
        /// </summary>
        private void OnLowFrequencyButtonClickEvent()
        {
            if (m_LowSplashFrequency)
            {
                return;
            }

            DialogParams dialogParams = new DialogParams();
            dialogParams.Mode = 2;
            dialogParams.Title = GameEntry.Localization.GetString("12022");
            dialogParams.Message = GameEntry.Localization.GetString("12023");
            dialogParams.ConfirmText = GameEntry.Localization.GetString("90002");
            dialogParams.OnClickConfirm = (userData) =>
            {
                // Confirming sends two ResistScreenFlicker commands in this order. The high option
                // sends 1 then 3 instead.
                LinkedManager.ResistScreenFlicker(0);
                LinkedManager.ResistScreenFlicker(2);

                m_LowSplashFrequency = true;
                UpdateSelectedButtonSprite(m_LowFrequencyButton, m_LowSplashFrequency);
                UpdateSelectedButtonSprite(m_HighFrequencyButton, !m_LowSplashFrequency);

                GameEntry.Setting.SetBool("SplashFrequency", m_LowSplashFrequency);
                GameEntry.Setting.Save();
            };
            dialogParams.CancelText = GameEntry.Localization.GetString("90001");
            dialogParams.OnClickCancel = null;
            GameEntry.UI.OpenDialog(dialogParams);
        }

        private void OnHighFrequencyButtonClickEvent()
        {
            if (!m_LowSplashFrequency)
            {
                return;
            }

            DialogParams dialogParams = new DialogParams();
            dialogParams.Mode = 2;
            dialogParams.Title = GameEntry.Localization.GetString("12022");
            dialogParams.Message = GameEntry.Localization.GetString("12023");
            dialogParams.ConfirmText = GameEntry.Localization.GetString("90002");
            dialogParams.OnClickConfirm = (userData) =>
            {
                LinkedManager.ResistScreenFlicker(1);
                LinkedManager.ResistScreenFlicker(3);

                m_LowSplashFrequency = false;
                UpdateSelectedButtonSprite(m_LowFrequencyButton, m_LowSplashFrequency);
                UpdateSelectedButtonSprite(m_HighFrequencyButton, !m_LowSplashFrequency);

                GameEntry.Setting.SetBool("SplashFrequency", m_LowSplashFrequency);
                GameEntry.Setting.Save();
            };
            dialogParams.CancelText = GameEntry.Localization.GetString("90001");
            dialogParams.OnClickCancel = null;
            GameEntry.UI.OpenDialog(dialogParams);
        }

        /// <summary>
        /// With a linked plane whose DroneStatus is neither Unlock nor UnlockSelfCheckOK, a warning
        /// tip is shown and no dialog opens. With no linked plane it goes straight to the dialog.
        /// </summary>
        private void OnDBMButtonClickEvent()
        {
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            if (linkedPlane != null && linkedPlane.DroneStatus != (byte)DroneStatusMask.Unlock && linkedPlane.DroneStatus != (byte)DroneStatusMask.UnlockSelfCheckOK)
            {
                string text = GameEntry.Localization.GetString("90025");//飞行器已解锁， 无法切换DBM。
                System.DateTime dateTime = System.DateTime.Now;
                // The predicate closes over the click time and turns true 2.5 seconds later, which
                // is when the tip can be dismissed.
                GameEntry.ShowMessageMgr.ShowTip(text, () =>
                {
                    return (System.DateTime.Now - dateTime).TotalSeconds >= 2.5f;
                }, TipItem.TipsLevel.Warning);
                return;
            }

            DialogParams dialogParams = new DialogParams();
            dialogParams.Mode = 2;
            dialogParams.Title = GameEntry.Localization.GetString("12024");
            dialogParams.Message = GameEntry.Localization.GetString("12025");
            dialogParams.ConfirmText = GameEntry.Localization.GetString("90002");
            dialogParams.CancelText = GameEntry.Localization.GetString("90001");
            dialogParams.OnClickConfirm = (userData) =>
            {
                // The power is flipped only on confirm, and the new level goes to SwitchDBM before
                // the repaint and save.
                m_LowDBM = !m_LowDBM;
                LinkedManager.SwitchDBM(m_LowDBM);
                UpdateToggleButtonSprite(m_DBMButton, !m_LowDBM);

                GameEntry.Setting.SetBool("DBM", m_LowDBM);
                GameEntry.Setting.Save();
            };
            GameEntry.UI.OpenDialog(dialogParams);
        }

        private void OnLockScreenButtonClickEvent()
        {
            m_LockScreen = !m_LockScreen;
            UpdateToggleButtonSprite(m_LockScreenButton, m_LockScreen);

            GameEntry.Setting.SetBool("LockScreen", m_LockScreen);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// All three quality handlers repaint all three buttons from the same comparisons, apply
        /// the level through QualitySettings, and persist the index.
        /// </summary>
        private void OnLowQualityButtonClickEvent()
        {
            m_CurrentQualitySetting = 0;
            UpdateSelectedButtonSprite(m_LowQualityButton, m_CurrentQualitySetting == 0);
            UpdateSelectedButtonSprite(m_MediumQualityButton, m_CurrentQualitySetting == 1);
            UpdateSelectedButtonSprite(m_HighQualityButton, m_CurrentQualitySetting == 2);
            QualitySettings.SetQualityLevel(m_CurrentQualitySetting);

            GameEntry.Setting.SetInt("QualitySetting", m_CurrentQualitySetting);
            GameEntry.Setting.Save();
        }

        private void OnMediumQualityButtonClickEvent()
        {
            m_CurrentQualitySetting = 1;
            UpdateSelectedButtonSprite(m_LowQualityButton, m_CurrentQualitySetting == 0);
            UpdateSelectedButtonSprite(m_MediumQualityButton, m_CurrentQualitySetting == 1);
            UpdateSelectedButtonSprite(m_HighQualityButton, m_CurrentQualitySetting == 2);
            QualitySettings.SetQualityLevel(m_CurrentQualitySetting);

            GameEntry.Setting.SetInt("QualitySetting", m_CurrentQualitySetting);
            GameEntry.Setting.Save();
        }

        private void OnHighQualityButtonClickEvent()
        {
            m_CurrentQualitySetting = 2;
            UpdateSelectedButtonSprite(m_LowQualityButton, m_CurrentQualitySetting == 0);
            UpdateSelectedButtonSprite(m_MediumQualityButton, m_CurrentQualitySetting == 1);
            UpdateSelectedButtonSprite(m_HighQualityButton, m_CurrentQualitySetting == 2);
            QualitySettings.SetQualityLevel(m_CurrentQualitySetting);

            GameEntry.Setting.SetInt("QualitySetting", m_CurrentQualitySetting);
            GameEntry.Setting.Save();
        }

        private void OnResetCameraButtonClickEvent()
        {
            // Recentres the camera horizontally and sends the default vertical value. The two null
            // arguments are passed through to UpdatePlaneCameraAngle as they are.
            LinkedManager.UpdatePlaneCameraAngle(Calrobex.HorizontalMode.Center, Calrobex.VerticalMode.DefaultValue, null, null);
        }

        /// <summary>
        /// Because ShowCrossCalibrateGroup sets at most one form, the stored callback runs at most
        /// once per click, right after that form calibrates. With neither form set, the click does
        /// nothing.
        /// </summary>
        private void OnCalibrateButtonClickEvent()
        {
            if (m_FlightForm != null)
            {
                m_FlightForm.CalibrateCallback();
                m_CalibrateCallback?.Invoke();
            }

            if (m_BattleForm != null)
            {
                m_BattleForm.CalibrateCallback();
                m_CalibrateCallback?.Invoke();
            }
        }

        private void OnShutterButtonClickEvent()
        {
            m_Shutter = !m_Shutter;
            UpdateToggleButtonSprite(m_ShutterButton, m_Shutter);

            GameEntry.Setting.SetBool("ShutterSetting", m_Shutter);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// By release time onValueChanged has already updated m_CertifyPercent, so the saved and
        /// sent values are the dragged integer.
        /// </summary>
        private void OnCertifySliderPointerUp(BaseEventData baseEventData)
        {
            GameEntry.Setting.SetByte("CertifySetting", m_CertifyPercent);
            GameEntry.Setting.Save();

            m_CertifyPercent = (byte)m_CertifySlider.value;
            LinkedManager.LaserCertification(m_CertifyPercent);
        }

        private void OnCertifySliderValueChanged(float value)
        {
            m_CertifyPercent = (byte)value;
            m_CertifyInputField.text = string.Format("{0}", m_CertifyPercent);
        }

        /// <summary>
        /// A value that fails to parse as a byte, such as empty text, "-1" or "300", keeps the
        /// previous percent. A parsed value is clamped, so "45" becomes 30. The slider and text are
        /// then rewritten to match, saved and sent.
        /// </summary>
        private void OnCertifyInputFieldEndEdit(string value)
        {
            byte percent;
            if (byte.TryParse(value, out percent))
            {
                m_CertifyPercent = (byte)Mathf.Clamp(percent, m_CertifySliderMinValue, m_CertifySliderMaxValue);
            }

            m_CertifySlider.value = m_CertifyPercent;
            m_CertifyInputField.text = string.Format("{0}", m_CertifyPercent);

            GameEntry.Setting.SetByte("CertifySetting", m_CertifyPercent);
            GameEntry.Setting.Save();

            LinkedManager.LaserCertification(m_CertifyPercent);
        }

        /// <summary>
        /// Enabling outside the Windows editor takes two steps. The first click only reveals the
        /// password field. Later clicks proceed only when its text matches, and a wrong entry
        /// returns with the field still shown. Disabling, or any click in the Windows editor,
        /// toggles straight away.
        /// </summary>
        private void OnDeveloperModeButtonClickEvent()
        {
            if (!m_DeveloperMode && Application.platform != RuntimePlatform.WindowsEditor)
            {
                if (!m_PasswordInputField.gameObject.activeSelf)
                {
                    m_PasswordInputField.gameObject.SetActive(true);
                    return;
                }
                else
                {
                    if (m_PasswordInputField.text != m_DeveloperModePassword)
                    {
                        return;
                    }
                }
            }

            m_PasswordInputField.gameObject.SetActive(false);
            m_DeveloperMode = !m_DeveloperMode;
            UpdateToggleButtonSprite(m_DeveloperModeButton, m_DeveloperMode);

            GameEntry.Setting.SetBool("DeveloperMode", m_DeveloperMode);
            GameEntry.Setting.Save();

            // The new state is pushed to the drone manager and the debugger window as well as
            // saved, so both follow the toggle immediately.
            GameEntry.DroneMgr.DeveloperMode = m_DeveloperMode;
            GameEntry.Debugger.ActiveWindow = m_DeveloperMode;
        }

        /// <summary>
        /// Counts quick taps. A tap within m_MaxIntervalTime of m_LastPressedRealtimeSinceStartup
        /// adds one, and a slower tap resets the count to 0. From 0, five counted taps reach 5 and
        /// reveal the developer group in place of the tap group.
        /// </summary>
        private void OnMultipleButtonClickEvent()
        {
            // When developer mode is already on, or the limit was already reached, the counter and
            // reference time are reset and nothing else happens.
            if (m_DeveloperMode || m_CurrentPressedTime >= m_MaxPressedTime)
            {
                m_LastPressedRealtimeSinceStartup = 0f;
                m_CurrentPressedTime = 0;
                return;
            }

            bool singlePressed = Time.realtimeSinceStartup - m_LastPressedRealtimeSinceStartup > m_MaxIntervalTime;
            // The ternary assigns the pre-incremented value back, so the count rises by exactly
            // one per quick tap.
            m_CurrentPressedTime = singlePressed ? (byte)0 : ++m_CurrentPressedTime;
            if (m_CurrentPressedTime >= m_MaxPressedTime)
            {
                m_DeveloperGroup.gameObject.SetActive(true);
                m_MultipleGroup.gameObject.SetActive(false);
            }

            return;
        }
    }
}
