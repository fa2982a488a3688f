/*
 * Drives a drone settings panel: it loads saved preferences into local fields, shows each choice
 * by swapping button sprites and text colours, and on each click updates the field, saves the
 * setting and, for most options, sends a matching command to the linked drone. Awake only attaches
 * the click handlers. InitControlPanel must run before the panel is shown, because it is what
 * loads the values and syncs the visuals and help panels. OnUpdateControlPanel shows or hides the
 * speed group based on the current procedure, and ShutdownControlPanel passes shutdown on to the
 * custom stick panel. Each private field mirrors one setting key, and each handler keeps the
 * field, sprites and saved value in step.
 */
using GameFramework;
using GameFramework.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// One MonoBehaviour holds every control: serialized references are wired in the inspector, and
    /// the private fields below hold the current choice for each group between clicks.
    /// </summary>
    public class ControlPanel : MonoBehaviour
    {
        /// <summary>
        /// Used only by UpdateToggleButtonSprite for two-state switches such as avoidance, laser,
        /// vibrate, auto land and dynamic stick.
        /// </summary>
        [SerializeField] private Sprite m_ToggleOnSprite;
        [SerializeField] private Sprite m_ToggleOffSprite;

        /// <summary>
        /// Used by UpdateSelectedButtonSprite for option groups where exactly one button is
        /// highlighted, such as light, speed, landing, sensitivity, control mode and device.
        /// </summary>
        [Space(3f)] [SerializeField] private Sprite m_UnSelectedSprite;
        [SerializeField] private Sprite m_SelectedSprite;

        /// <summary>
        /// Each cross button has its own default and selected image, and UpdateCrossButtonSprite
        /// picks between them.
        /// </summary>
        [Space(3f)] [SerializeField] private Sprite m_CircleCrossDefaultSprite;
        [SerializeField] private Sprite m_CircleCrossSelectedSprite;
        [SerializeField] private Sprite m_RectangleCrossDefaultSprite;
        [SerializeField] private Sprite m_RectangleCrossSelectedSprite;

        [Header("灯光")]
        [SerializeField] private Button m_LightOffButton;
        [SerializeField] private Button m_LowLightIntensityButton;
        [SerializeField] private Button m_MediumLightIntensityButton;
        [SerializeField] private Button m_HighLightIntensityButton;

        /// <summary>
        /// 0 means the off button is selected and 1 to 3 mark the intensity buttons; the same
        /// number is sent to SetRGBBrightness. Stored under "LightIntensity" with default 2.
        /// </summary>
        private int m_LightMode;

        [Header("飞行速度")]
        [SerializeField] private RectTransform m_MovingSpeedGroup;
        [SerializeField] private Button m_LowSpeedButton;
        [SerializeField] private Button m_MediumSpeedButton;
        [SerializeField] private Button m_HighSpeedButton;

        /// <summary>
        /// Only 1 to 3 have buttons, so a stored 0 or out-of-range value leaves none highlighted.
        /// The value is sent as the first argument of SetVelocity and stored under
        /// "DroneMoveSpeed".
        /// </summary>
        private int m_MovingSpeedMode;

        [Header("降落速度")]
        [SerializeField] private Button m_SlowLandingButton;
        [SerializeField] private Button m_FastLandingButton;

        /// <summary>
        /// 0 selects slow and 1 selects fast, matching the argument to SetLandSpeed. Stored under
        /// "LandingSpeedMode" with default 0.
        /// </summary>
        private int m_LandingSpeedMode;


        [Header("航向角灵敏度")]
        [SerializeField] private Button m_LowSensitivityButton;
        [SerializeField] private Button m_MediumSensitivityButton;
        [SerializeField] private Button m_HighSensitivityButton;

        /// <summary>
        /// Values 1 to 3 match the argument to SetYawRate. Stored under "Sensitivity" with default
        /// 2.
        /// </summary>
        private int m_Sensitivity;

        [Header("控制方式")]
        [SerializeField] private Button m_JapaneseButton;
        [SerializeField] private Button m_AmericanButton;
        [SerializeField] private Button m_JapaneseAmericanHelpButton;

        /// <summary>
        /// True highlights m_JapaneseButton and false highlights m_AmericanButton. Stored under
        /// "DroneControlMode"; the default false highlights the American button first.
        /// </summary>
        private bool m_UseJapaneseHand;

        /// <summary>
        /// This help panel is only shown or hidden; InitControlPanel closes it each time the panel
        /// is set up.
        /// </summary>
        [SerializeField] private RectTransform m_JapaneseAmericanPanel;
        [SerializeField] private Button m_CloseJapaneseAmericanPanelButton;

        [Header("遥控设备")]
        [SerializeField] private RectTransform m_KeyboardMouseGroup;
        [SerializeField] private Button m_MouseButton;
        [SerializeField] private Button m_KeyboardButton;

        [SerializeField] private Button m_KeyboardMouseHelpButton;

        /// <summary>
        /// True highlights the mouse button. Stored under "ControlDevice" with default true.
        /// </summary>
        private bool m_UseMouseDevice;

        [Header("遥控设备提示")]
        [SerializeField] private RectTransform m_KeyboardMousePanel;
        [SerializeField] private Image m_KeyboardMouseImage;

        /// <summary>
        /// Lets the inspector assign one help image per language;
        /// OnKeyboardMouseHelpButtonClickEvent searches these pairs for the current localization
        /// language.
        /// </summary>
        [Serializable]
        private struct LanguageSpritePair
        {
            public Language Language;
            public Sprite Sprite;
        }

        /// <summary>
        /// Order matters: element 0 is the fallback image when no entry matches the current
        /// language.
        /// </summary>
        [SerializeField] private LanguageSpritePair[] m_LanguageSpritePairs;

        [SerializeField] private Button m_CloseKeyboardMousePanelButton;

        [Header("摇杆跟随")]
        [SerializeField] private RectTransform m_ButtonsLayoutGroup;
        [SerializeField, Tooltip("摇杆跟随")] private Button m_DynamicButton;

        /// <summary>
        /// Stored under "DynamicStick" with default true. When toggled, it is also written to
        /// GameEntry.DroneMgr.DynamicStick so the change applies at once.
        /// </summary>
        private bool m_UseDynamicStick;

        [SerializeField, Tooltip("自定义摇杆位置")] private Button m_CustomButton;
        /// <summary>
        /// Opened by the custom button through Initialize, hidden by InitControlPanel and shut down
        /// by ShutdownControlPanel.
        /// </summary>
        [SerializeField] private CustomStickPanel m_CustomStickPanel;

        [Header("准星类型")]
        [SerializeField] private Button m_CircleCrossButton;
        [SerializeField] private Button m_RectangleCrossButton;

        /// <summary>
        /// True means the circle cross is chosen. Stored under "DroneCrossType" with default true.
        /// </summary>
        private bool m_UseCircleCross;

        [Header("避障模式")]
        [SerializeField] private Button m_AvoidanceButton;

        /// <summary>
        /// Stored under "AutoAvoidance" with default false; its new value is sent through
        /// EnableOrDisableAvoidance on each toggle.
        /// </summary>
        private bool m_AutoAvoidance;

        [Header("红外激光接收")]
        [SerializeField] private Button m_LaserButton;

        /// <summary>
        /// Stored under "DroneLaser" with default false; the new state is sent through
        /// OpenOrCloseReserveLaser.
        /// </summary>
        private bool m_EnableLaser;

        [Header("震动")]
        [SerializeField] private Button m_VibrateButton;

        /// <summary>
        /// Stored under "Vibrate" with default false; it is only saved here and sends no drone
        /// command.
        /// </summary>
        private bool m_Vibrate;

        [Header("低电量自动降落")]
        [SerializeField] private Button m_AutoLandButton;

        /// <summary>
        /// Stored under "AutoLand" with default true; it is sent through EnableOrDisableBattery and
        /// passed to DroneMgr.UpdateMinBattery together with m_LowPower.
        /// </summary>
        private bool m_AutoLand;

        [Header("低电量提醒")]
        [SerializeField] private InputField m_LowPowerInputField;

        /// <summary>
        /// Low-power threshold, default 5. User edits are clamped to 5 to 90 before it is saved and
        /// passed to DroneMgr.UpdateMinBattery.
        /// </summary>
        private int m_LowPower;

        [Header("红外避障校准")]
        [SerializeField] private Button m_AvoidanceCalibrateButton;

        [Header("IMU校准")]
        [SerializeField] private Button m_IMUCalibrateButton;

        [Header("起飞校准")]
        [SerializeField] private Button m_DeviationCalibrateButton;

        /// <summary>
        /// Both properties read GameEntry.DroneMgr on every access, so they always reflect the
        /// current link rather than a cached one. LinkedPlane can be null, which the calibrate
        /// handlers check.
        /// </summary>
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        /// <summary>
        /// Only wires listeners; values and visuals are not loaded until InitControlPanel is
        /// called.
        /// </summary>
        private void Awake()
        {
            ButtonsAddListener();
        }

        /// <summary>
        /// Each event is cleared before its handler is added, so calling this again does not stack
        /// duplicate handlers. This also drops any listeners assigned to these events in the
        /// inspector.
        /// </summary>
        private void ButtonsAddListener()
        {
            m_LightOffButton.onClick.RemoveAllListeners();
            m_LightOffButton.onClick.AddListener(OnLightOffButtonClickEvent);
            m_LowLightIntensityButton.onClick.RemoveAllListeners();
            m_LowLightIntensityButton.onClick.AddListener(OnLowLightIntensityButtonClickEvent);
            m_MediumLightIntensityButton.onClick.RemoveAllListeners();
            m_MediumLightIntensityButton.onClick.AddListener(OnMediumLightIntensityButtonClickEvent);
            m_HighLightIntensityButton.onClick.RemoveAllListeners();
            m_HighLightIntensityButton.onClick.AddListener(OnHighLightIntensityButtonClickEvent);

            m_LowSpeedButton.onClick.RemoveAllListeners();
            m_LowSpeedButton.onClick.AddListener(OnLowSpeedButtonClickEvent);
            m_MediumSpeedButton.onClick.RemoveAllListeners();
            m_MediumSpeedButton.onClick.AddListener(OnMediumSpeedButtonClickEvent);
            m_HighSpeedButton.onClick.RemoveAllListeners();
            m_HighSpeedButton.onClick.AddListener(OnHighSpeedButtonClickEvent);

            m_SlowLandingButton.onClick.RemoveAllListeners();
            m_SlowLandingButton.onClick.AddListener(OnSlowLandingButtonClickEvent);
            m_FastLandingButton.onClick.RemoveAllListeners();
            m_FastLandingButton.onClick.AddListener(OnFastLandingButtonClickEvent);

            m_LowSensitivityButton.onClick.RemoveAllListeners();
            m_LowSensitivityButton.onClick.AddListener(OnLowSensitivityButtonClickEvent);
            m_MediumSensitivityButton.onClick.RemoveAllListeners();
            m_MediumSensitivityButton.onClick.AddListener(OnMediumSensitivityButtonClickEvent);
            m_HighSensitivityButton.onClick.RemoveAllListeners();
            m_HighSensitivityButton.onClick.AddListener(OnHighSensitivityButtonClickEvent);

            m_JapaneseButton.onClick.RemoveAllListeners();
            m_JapaneseButton.onClick.AddListener(OnJapaneseButtonClickEvent);
            m_AmericanButton.onClick.RemoveAllListeners();
            m_AmericanButton.onClick.AddListener(OnAmericanButtonClickEvent);
            m_JapaneseAmericanHelpButton.onClick.RemoveAllListeners();
            m_JapaneseAmericanHelpButton.onClick.AddListener(OnJapaneseAmericanHelpButtonClickEvent);
            m_CloseJapaneseAmericanPanelButton.onClick.RemoveAllListeners();
            m_CloseJapaneseAmericanPanelButton.onClick.AddListener(OnCloseJapaneseAmericanPanelButtonClickEvent);

            m_MouseButton.onClick.RemoveAllListeners();
            m_MouseButton.onClick.AddListener(OnMouseButtonClickEvent);
            m_KeyboardButton.onClick.RemoveAllListeners();
            m_KeyboardButton.onClick.AddListener(OnKeyboardButtonClickEvent);
            m_KeyboardMouseHelpButton.onClick.RemoveAllListeners();
            m_KeyboardMouseHelpButton.onClick.AddListener(OnKeyboardMouseHelpButtonClickEvent);
            m_CloseKeyboardMousePanelButton.onClick.RemoveAllListeners();
            m_CloseKeyboardMousePanelButton.onClick.AddListener(OnCloseKeyboardMousePanelButtonClickEvent);

            m_DynamicButton.onClick.RemoveAllListeners();
            m_DynamicButton.onClick.AddListener(OnDynamicButtonClickEvent);
            m_CustomButton.onClick.RemoveAllListeners();
            m_CustomButton.onClick.AddListener(OnCustomButtonClickEvent);

            m_CircleCrossButton.onClick.RemoveAllListeners();
            m_CircleCrossButton.onClick.AddListener(OnCircleCrossButtonClickEvent);
            m_RectangleCrossButton.onClick.RemoveAllListeners();
            m_RectangleCrossButton.onClick.AddListener(OnRectangleCrossButtonClickEvent);

            m_AvoidanceButton.onClick.RemoveAllListeners();
            m_AvoidanceButton.onClick.AddListener(OnAutoAvoidanceButtonClickEvent);

            m_LaserButton.onClick.RemoveAllListeners();
            m_LaserButton.onClick.AddListener(OnLaserButtonClickEvent);

            m_VibrateButton.onClick.RemoveAllListeners();
            m_VibrateButton.onClick.AddListener(OnVibrateButtonClickEvent);

            m_AutoLandButton.onClick.RemoveAllListeners();
            m_AutoLandButton.onClick.AddListener(OnAutoLandButtonClickEvent);

            // Uses onEndEdit rather than a per-keystroke event, so parsing and clamping run once
            // the user finishes typing.
            m_LowPowerInputField.onEndEdit.RemoveAllListeners();
            m_LowPowerInputField.onEndEdit.AddListener(OnLowPowerInputFieldEndEdit);

            m_AvoidanceCalibrateButton.onClick.RemoveAllListeners();
            m_AvoidanceCalibrateButton.onClick.AddListener(OnAvoidanceCalibrateButtonClickEvent);

            m_IMUCalibrateButton.onClick.RemoveAllListeners();
            m_IMUCalibrateButton.onClick.AddListener(OnIMUCalibrateButtonClickEvent);

            m_DeviationCalibrateButton.onClick.RemoveAllListeners();
            m_DeviationCalibrateButton.onClick.AddListener(OnDeviationCalibrateButtonClickEvent);
        }

        /// <summary>
        /// For each group it reads the setting with its default, stores it in the field and
        /// refreshes the sprites. It sends no commands to the drone; only the click handlers do
        /// that. Example: with no saved "LightIntensity" the value is 2, so only the medium light
        /// button gets the selected sprite.
        /// </summary>
        public void InitControlPanel()
        {
            m_LightMode = GameEntry.Setting.GetInt("LightIntensity", 2);
            UpdateSelectedButtonSprite(m_LightOffButton, m_LightMode == 0);
            UpdateSelectedButtonSprite(m_LowLightIntensityButton, m_LightMode == 1);
            UpdateSelectedButtonSprite(m_MediumLightIntensityButton, m_LightMode == 2);
            UpdateSelectedButtonSprite(m_HighLightIntensityButton, m_LightMode == 3);

            m_MovingSpeedMode = GameEntry.Setting.GetInt("DroneMoveSpeed", 2);
            UpdateSelectedButtonSprite(m_LowSpeedButton, m_MovingSpeedMode == 1);
            UpdateSelectedButtonSprite(m_MediumSpeedButton, m_MovingSpeedMode == 2);
            UpdateSelectedButtonSprite(m_HighSpeedButton, m_MovingSpeedMode == 3);

            m_LandingSpeedMode = GameEntry.Setting.GetInt("LandingSpeedMode", 0);
            UpdateSelectedButtonSprite(m_SlowLandingButton, m_LandingSpeedMode == 0);
            UpdateSelectedButtonSprite(m_FastLandingButton, m_LandingSpeedMode == 1);

            m_Sensitivity = GameEntry.Setting.GetInt("Sensitivity", 2);
            UpdateSelectedButtonSprite(m_LowSensitivityButton, m_Sensitivity == 1);
            UpdateSelectedButtonSprite(m_MediumSensitivityButton, m_Sensitivity == 2);
            UpdateSelectedButtonSprite(m_HighSensitivityButton, m_Sensitivity == 3);

            m_UseJapaneseHand = GameEntry.Setting.GetBool("DroneControlMode", false);
            UpdateSelectedButtonSprite(m_JapaneseButton, m_UseJapaneseHand);
            UpdateSelectedButtonSprite(m_AmericanButton, !m_UseJapaneseHand);
            // Help panels start closed each time the panel is set up, even if they were left open
            // before.
            m_JapaneseAmericanPanel.gameObject.SetActive(false);

            // The keyboard and mouse choice is shown only in the macOS and Windows editor or
            // player; elsewhere the group is hidden, but the saved value is still loaded.
            bool active = Application.platform == RuntimePlatform.OSXEditor
                          || Application.platform == RuntimePlatform.OSXPlayer
                          || Application.platform == RuntimePlatform.WindowsEditor
                          || Application.platform == RuntimePlatform.WindowsPlayer;
            m_KeyboardMouseGroup.gameObject.SetActive(active);
            m_UseMouseDevice = GameEntry.Setting.GetBool("ControlDevice", true);
            UpdateSelectedButtonSprite(m_MouseButton, m_UseMouseDevice);
            UpdateSelectedButtonSprite(m_KeyboardButton, !m_UseMouseDevice);
            m_KeyboardMousePanel.gameObject.SetActive(false);

            m_UseDynamicStick = GameEntry.Setting.GetBool("DynamicStick", true);
            UpdateToggleButtonSprite(m_DynamicButton, m_UseDynamicStick);
            // The custom stick panel starts hidden, and only the custom button opens it again.
            m_CustomStickPanel.gameObject.SetActive(false);

            // The dynamic-stick and custom buttons are hidden while any of the flight, aerial,
            // battle or AR forms is loaded.
            bool showLayoutGroup = ShowButtonsLayoutGroup();
            m_ButtonsLayoutGroup.gameObject.SetActive(showLayoutGroup);

            m_UseCircleCross = GameEntry.Setting.GetBool("DroneCrossType", true);
            // Both cross buttons get the same flag; UpdateCrossButtonSprite inverts the choice for
            // the rectangle button, so only one shows its selected image.
            UpdateCrossButtonSprite(m_CircleCrossButton, true, m_UseCircleCross);
            UpdateCrossButtonSprite(m_RectangleCrossButton, false, m_UseCircleCross);

            m_AutoAvoidance = GameEntry.Setting.GetBool("AutoAvoidance", false);
            UpdateToggleButtonSprite(m_AvoidanceButton, m_AutoAvoidance);

            m_EnableLaser = GameEntry.Setting.GetBool("DroneLaser", false);
            UpdateToggleButtonSprite(m_LaserButton, m_EnableLaser);

            m_Vibrate = GameEntry.Setting.GetBool("Vibrate", false);
            UpdateToggleButtonSprite(m_VibrateButton, m_Vibrate);

            m_AutoLand = GameEntry.Setting.GetBool("AutoLand", true);
            UpdateToggleButtonSprite(m_AutoLandButton, m_AutoLand);

            // The saved threshold is shown as plain integer text; the 5 to 90 clamp is applied
            // only when the user edits the field.
            m_LowPower = GameEntry.Setting.GetInt("LowPower", 5);
            m_LowPowerInputField.text = string.Format("{0}", m_LowPower);
        }

        /// <summary>
        /// Meant to be called repeatedly while the panel is open. The speed group is hidden while
        /// the current procedure is ProcedureDrivingAR or ProcedureBattle, and shown for any other
        /// procedure.
        /// </summary>
        public void OnUpdateControlPanel()
        {
            var active = true;
            if (GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR)
            {
                active = !(GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR);
            }

            if (GameEntry.Procedure.CurrentProcedure is ProcedureBattle)
            {
                active = !(GameEntry.Procedure.CurrentProcedure is ProcedureBattle);
            }

            // SetActive is called only when the state differs, so repeated calls with no change do
            // nothing.
            if (m_MovingSpeedGroup.gameObject.activeSelf != active)
            {
                m_MovingSpeedGroup.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Only the custom stick panel is shut down; fields and saved settings are left as they
        /// are.
        /// </summary>
        public void ShutdownControlPanel()
        {
            m_CustomStickPanel.Shutdown();
        }

        /// <summary>
        /// Returns false as soon as any loaded form's Logic is AerialForm, FlightForm, BattleForm
        /// or ARForm. It returns true otherwise, including when no forms are loaded.
        /// </summary>
        public bool ShowButtonsLayoutGroup()
        {
            var forms = GameEntry.UI.GetAllLoadedUIForms();
            foreach (var form in forms)
            {
                var formLogic = form.Logic;
                if (formLogic is AerialForm || formLogic is FlightForm || formLogic is BattleForm || formLogic is ARForm)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The button must have exactly two Text children; inactive ones count because of the true
        /// argument. Any other count logs an error and leaves the button unchanged. On sets the on
        /// sprite, dims the first text to half-alpha white and darkens the second; off reverses
        /// both, so the dark label marks the current state.
        /// </summary>
        private void UpdateToggleButtonSprite(Button button, bool toggleOn)
        {
            var childTexts = button.GetComponentsInChildren<Text>(true);
            if (childTexts == null || childTexts.Length != 2)
            {
                Debug.LogError($"{button.name}中不存在两个Text!");
                return;
            }

            if (toggleOn)
            {
                button.image.overrideSprite = m_ToggleOnSprite;
                childTexts[0].color = new Color(1f, 1f, 1f, 0.5019608f);
                childTexts[1].color = new Color(0.145098f, 0.1490196f, 0.2117647f, 1f);
            }
            else
            {
                button.image.overrideSprite = m_ToggleOffSprite;
                childTexts[0].color = new Color(0.145098f, 0.1490196f, 0.2117647f, 1f);
                childTexts[1].color = new Color(1f, 1f, 1f, 0.5019608f);
            }
        }

        /// <summary>
        /// Takes the first Text found in the children. A button with no Text still gets its sprite;
        /// only the colour change is skipped. Selected text is dark and opaque, unselected text is
        /// white at half alpha.
        /// </summary>
        private void UpdateSelectedButtonSprite(Button button, bool selected)
        {
            var childText = button.GetComponentInChildren<Text>();
            if (selected)
            {
                button.image.overrideSprite = m_SelectedSprite;
                if (childText)
                    childText.color = new Color(0.098f, 0.102f, 0.141f, 1f);
            }
            else
            {
                button.image.overrideSprite = m_UnSelectedSprite; 
                if (childText)
                    childText.color = new Color(1f, 1f, 1f, 0.5f);
            }
        }

        /// <summary>
        /// With circleCross true, the circle button gets its selected sprite and the rectangle
        /// button its default; with false it is the other way round. Calling it for both buttons
        /// with the same flag therefore highlights exactly one.
        /// </summary>
        private void UpdateCrossButtonSprite(Button button, bool circleButton, bool circleCross)
        {
            if (circleButton)
            {
                button.image.overrideSprite = circleCross ? m_CircleCrossSelectedSprite : m_CircleCrossDefaultSprite;
            }
            else
            {
                button.image.overrideSprite = circleCross ? m_RectangleCrossDefaultSprite : m_RectangleCrossSelectedSprite;
            }
        }

        /// <summary>
        /// Off uses EnableOrDisableLed(0), while the three levels call SetRGBBrightness with the
        /// same number as the mode. The command is sent with null callbacks, so the UI and setting
        /// change without waiting for any reply from the drone.
        /// </summary>
        private void OnLightOffButtonClickEvent()
        {
            LinkedManager.EnableOrDisableLed(0, null, null);

            m_LightMode = 0;
            // All four buttons are refreshed so the one that was selected before goes back to the
            // unselected sprite.
            UpdateSelectedButtonSprite(m_LightOffButton, m_LightMode == 0);
            UpdateSelectedButtonSprite(m_LowLightIntensityButton, m_LightMode == 1);
            UpdateSelectedButtonSprite(m_MediumLightIntensityButton, m_LightMode == 2);
            UpdateSelectedButtonSprite(m_HighLightIntensityButton, m_LightMode == 3);
            // Saving after each change keeps the choice for the next InitControlPanel.
            GameEntry.Setting.SetInt("LightIntensity", m_LightMode);
            GameEntry.Setting.Save();
        }

        private void OnLowLightIntensityButtonClickEvent()
        {
            // Level 1 sent as brightness, then stored as light mode 1.
            LinkedManager.SetRGBBrightness(1, null, null);

            m_LightMode = 1;
            UpdateSelectedButtonSprite(m_LightOffButton, m_LightMode == 0);
            UpdateSelectedButtonSprite(m_LowLightIntensityButton, m_LightMode == 1);
            UpdateSelectedButtonSprite(m_MediumLightIntensityButton, m_LightMode == 2);
            UpdateSelectedButtonSprite(m_HighLightIntensityButton, m_LightMode == 3);
            GameEntry.Setting.SetInt("LightIntensity", m_LightMode);
            GameEntry.Setting.Save();
        }

        private void OnMediumLightIntensityButtonClickEvent()
        {
            // Level 2, the same value InitControlPanel uses when nothing is saved.
            LinkedManager.SetRGBBrightness(2, null, null);

            m_LightMode = 2;
            UpdateSelectedButtonSprite(m_LightOffButton, m_LightMode == 0);
            UpdateSelectedButtonSprite(m_LowLightIntensityButton, m_LightMode == 1);
            UpdateSelectedButtonSprite(m_MediumLightIntensityButton, m_LightMode == 2);
            UpdateSelectedButtonSprite(m_HighLightIntensityButton, m_LightMode == 3);
            GameEntry.Setting.SetInt("LightIntensity", m_LightMode);
            GameEntry.Setting.Save();
        }

        private void OnHighLightIntensityButtonClickEvent()
        {
            // Level 3, the highest of the three brightness buttons.
            LinkedManager.SetRGBBrightness(3, null, null);

            m_LightMode = 3;
            UpdateSelectedButtonSprite(m_LightOffButton, m_LightMode == 0);
            UpdateSelectedButtonSprite(m_LowLightIntensityButton, m_LightMode == 1);
            UpdateSelectedButtonSprite(m_MediumLightIntensityButton, m_LightMode == 2);
            UpdateSelectedButtonSprite(m_HighLightIntensityButton, m_LightMode == 3);
            GameEntry.Setting.SetInt("LightIntensity", m_LightMode);
            GameEntry.Setting.Save();
        }

        private void OnLowSpeedButtonClickEvent()
        {
            // The second SetVelocity argument is always 0 here; only the first argument changes
            // with the chosen speed, 1 to 3.
            LinkedManager.SetVelocity(1, 0, null, null);

            m_MovingSpeedMode = 1;
            UpdateSelectedButtonSprite(m_LowSpeedButton, m_MovingSpeedMode == 1);
            UpdateSelectedButtonSprite(m_MediumSpeedButton, m_MovingSpeedMode == 2);
            UpdateSelectedButtonSprite(m_HighSpeedButton, m_MovingSpeedMode == 3);
            GameEntry.Setting.SetInt("DroneMoveSpeed", m_MovingSpeedMode);
            GameEntry.Setting.Save();
        }

        private void OnMediumSpeedButtonClickEvent()
        {
            // Medium speed, mode 2, which is also the default when nothing is saved.
            LinkedManager.SetVelocity(2, 0, null, null);

            m_MovingSpeedMode = 2;
            UpdateSelectedButtonSprite(m_LowSpeedButton, m_MovingSpeedMode == 1);
            UpdateSelectedButtonSprite(m_MediumSpeedButton, m_MovingSpeedMode == 2);
            UpdateSelectedButtonSprite(m_HighSpeedButton, m_MovingSpeedMode == 3);
            GameEntry.Setting.SetInt("DroneMoveSpeed", m_MovingSpeedMode);
            GameEntry.Setting.Save();
        }

        private void OnHighSpeedButtonClickEvent()
        {
            // High speed, mode 3.
            LinkedManager.SetVelocity(3, 0, null, null);

            m_MovingSpeedMode = 3;
            UpdateSelectedButtonSprite(m_LowSpeedButton, m_MovingSpeedMode == 1);
            UpdateSelectedButtonSprite(m_MediumSpeedButton, m_MovingSpeedMode == 2);
            UpdateSelectedButtonSprite(m_HighSpeedButton, m_MovingSpeedMode == 3);
            GameEntry.Setting.SetInt("DroneMoveSpeed", m_MovingSpeedMode);
            GameEntry.Setting.Save();
        }

        private void OnSlowLandingButtonClickEvent()
        {
            // Slow landing sends 0, the same value as the saved default.
            LinkedManager.SetLandSpeed(0, null, null);

            m_LandingSpeedMode = 0;
            UpdateSelectedButtonSprite(m_SlowLandingButton, m_LandingSpeedMode == 0);
            UpdateSelectedButtonSprite(m_FastLandingButton, m_LandingSpeedMode == 1);
            GameEntry.Setting.SetInt("LandingSpeedMode", m_LandingSpeedMode);
            GameEntry.Setting.Save();
        }

        private void OnFastLandingButtonClickEvent()
        {
            // Fast landing sends 1 and stores mode 1.
            LinkedManager.SetLandSpeed(1, null, null);

            m_LandingSpeedMode = 1;
            UpdateSelectedButtonSprite(m_SlowLandingButton, m_LandingSpeedMode == 0);
            UpdateSelectedButtonSprite(m_FastLandingButton, m_LandingSpeedMode == 1);
            GameEntry.Setting.SetInt("LandingSpeedMode", m_LandingSpeedMode);
            GameEntry.Setting.Save();
        }

        private void OnLowSensitivityButtonClickEvent()
        {
            // The sensitivity level is sent as the yaw rate argument, with the same 1 to 3 numbers
            // as the stored value.
            LinkedManager.SetYawRate(1, null, null);

            m_Sensitivity = 1;
            UpdateSelectedButtonSprite(m_LowSensitivityButton, m_Sensitivity == 1);
            UpdateSelectedButtonSprite(m_MediumSensitivityButton, m_Sensitivity == 2);
            UpdateSelectedButtonSprite(m_HighSensitivityButton, m_Sensitivity == 3);
            GameEntry.Setting.SetInt("Sensitivity", m_Sensitivity);
            GameEntry.Setting.Save();
        }

        private void OnMediumSensitivityButtonClickEvent()
        {
            // Medium sensitivity, 2, matching the default.
            LinkedManager.SetYawRate(2, null, null);

            m_Sensitivity = 2;
            UpdateSelectedButtonSprite(m_LowSensitivityButton, m_Sensitivity == 1);
            UpdateSelectedButtonSprite(m_MediumSensitivityButton, m_Sensitivity == 2);
            UpdateSelectedButtonSprite(m_HighSensitivityButton, m_Sensitivity == 3);
            GameEntry.Setting.SetInt("Sensitivity", m_Sensitivity);
            GameEntry.Setting.Save();
        }

        private void OnHighSensitivityButtonClickEvent()
        {
            // High sensitivity, 3.
            LinkedManager.SetYawRate(3, null, null);

            m_Sensitivity = 3;
            UpdateSelectedButtonSprite(m_LowSensitivityButton, m_Sensitivity == 1);
            UpdateSelectedButtonSprite(m_MediumSensitivityButton, m_Sensitivity == 2);
            UpdateSelectedButtonSprite(m_HighSensitivityButton, m_Sensitivity == 3);
            GameEntry.Setting.SetInt("Sensitivity", m_Sensitivity);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Only the saved setting and the visuals change; unlike the light and speed handlers, no
        /// drone command is sent.
        /// </summary>
        private void OnJapaneseButtonClickEvent()
        {
            m_UseJapaneseHand = true;
            UpdateSelectedButtonSprite(m_JapaneseButton, m_UseJapaneseHand);
            UpdateSelectedButtonSprite(m_AmericanButton, !m_UseJapaneseHand);
            GameEntry.Setting.SetBool("DroneControlMode", m_UseJapaneseHand);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Clears the flag, so the American button becomes the highlighted one.
        /// </summary>
        private void OnAmericanButtonClickEvent()
        {
            m_UseJapaneseHand = false;
            UpdateSelectedButtonSprite(m_JapaneseButton, m_UseJapaneseHand);
            UpdateSelectedButtonSprite(m_AmericanButton, !m_UseJapaneseHand);
            GameEntry.Setting.SetBool("DroneControlMode", m_UseJapaneseHand);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Only shows the help panel; the close button hides it again.
        /// </summary>
        private void OnJapaneseAmericanHelpButtonClickEvent()
        {
            m_JapaneseAmericanPanel.gameObject.SetActive(true);
        }

        private void OnCloseJapaneseAmericanPanelButtonClickEvent()
        {
            m_JapaneseAmericanPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Like the control mode, the device choice is only saved locally and not sent to the
        /// drone.
        /// </summary>
        private void OnMouseButtonClickEvent()
        {
            m_UseMouseDevice = true;
            UpdateSelectedButtonSprite(m_MouseButton, m_UseMouseDevice);
            UpdateSelectedButtonSprite(m_KeyboardButton, !m_UseMouseDevice);
            GameEntry.Setting.SetBool("ControlDevice", m_UseMouseDevice);
            GameEntry.Setting.Save();
        }

        private void OnKeyboardButtonClickEvent()
        {
            m_UseMouseDevice = false;
            UpdateSelectedButtonSprite(m_MouseButton, m_UseMouseDevice);
            UpdateSelectedButtonSprite(m_KeyboardButton, !m_UseMouseDevice);
            GameEntry.Setting.SetBool("ControlDevice", m_UseMouseDevice);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Finds the pair whose Language equals the current localization language. FindIndex
        /// returns -1 when none matches, and the image from element 0 is used instead. Example: if
        /// the language is not in the array, the first pair's sprite is shown. The panel is opened
        /// after the image is set.
        /// </summary>
        private void OnKeyboardMouseHelpButtonClickEvent()
        {
            var language = GameEntry.Localization.Language;
            var index = Array.FindIndex(m_LanguageSpritePairs, pair => pair.Language == language);
            m_KeyboardMouseImage.overrideSprite = index >= 0 ? m_LanguageSpritePairs[index].Sprite : m_LanguageSpritePairs[0].Sprite;
            m_KeyboardMousePanel.gameObject.SetActive(true);
        }

        private void OnCloseKeyboardMousePanelButtonClickEvent()
        {
            m_KeyboardMousePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Flips the flag, refreshes the toggle, saves it and then pushes it to DroneMgr, so the
        /// stick behaviour changes at once without waiting for the next InitControlPanel.
        /// </summary>
        private void OnDynamicButtonClickEvent()
        {
            m_UseDynamicStick = !m_UseDynamicStick;
            UpdateToggleButtonSprite(m_DynamicButton, m_UseDynamicStick);
            GameEntry.Setting.SetBool("DynamicStick", m_UseDynamicStick);
            GameEntry.Setting.Save();

            GameEntry.DroneMgr.DynamicStick = m_UseDynamicStick;
        }

        /// <summary>
        /// Only calls the custom stick panel's Initialize; the layout logic lives in that panel.
        /// </summary>
        private void OnCustomButtonClickEvent()
        {
            m_CustomStickPanel.Initialize();
        }

        /// <summary>
        /// The cross type is only saved and shown; no drone command is sent.
        /// </summary>
        private void OnCircleCrossButtonClickEvent()
        {
            m_UseCircleCross = true;
            UpdateCrossButtonSprite(m_CircleCrossButton, true, m_UseCircleCross);
            UpdateCrossButtonSprite(m_RectangleCrossButton, false, m_UseCircleCross);
            GameEntry.Setting.SetBool("DroneCrossType", m_UseCircleCross);
            GameEntry.Setting.Save();
        }

        private void OnRectangleCrossButtonClickEvent()
        {
            m_UseCircleCross = false;
            UpdateCrossButtonSprite(m_CircleCrossButton, true, m_UseCircleCross);
            UpdateCrossButtonSprite(m_RectangleCrossButton, false, m_UseCircleCross);
            GameEntry.Setting.SetBool("DroneCrossType", m_UseCircleCross);
            GameEntry.Setting.Save();
        }

        /// <summary>
        /// Sends the negation of the current value before flipping the field, so the command and
        /// the stored state end up the same. Example: with m_AutoAvoidance false, true is sent, the
        /// field becomes true and the toggle shows on.
        /// </summary>
        private void OnAutoAvoidanceButtonClickEvent()
        {
            LinkedManager.EnableOrDisableAvoidance(!m_AutoAvoidance, null, null);

            m_AutoAvoidance = !m_AutoAvoidance;
            UpdateToggleButtonSprite(m_AvoidanceButton, m_AutoAvoidance);
            GameEntry.Setting.SetBool("AutoAvoidance", m_AutoAvoidance);
            GameEntry.Setting.Save();
        }

        private void OnLaserButtonClickEvent()
        {
            // Same send-then-flip pattern as avoidance, using the negated current value; this call
            // takes an extra null argument.
            LinkedManager.OpenOrCloseReserveLaser(!m_EnableLaser, null, null, null);

            m_EnableLaser = !m_EnableLaser;
            UpdateToggleButtonSprite(m_LaserButton, m_EnableLaser);
            GameEntry.Setting.SetBool("DroneLaser", m_EnableLaser);
            GameEntry.Setting.Save();
        }

        private void OnVibrateButtonClickEvent()
        {
            // Vibration is a local preference only, so it is toggled and saved without a drone
            // command.
            m_Vibrate = !m_Vibrate;
            UpdateToggleButtonSprite(m_VibrateButton, m_Vibrate);
            GameEntry.Setting.SetBool("Vibrate", m_Vibrate);
            GameEntry.Setting.Save();
        }

        private void OnAutoLandButtonClickEvent()
        {
            // Here the flag is flipped first, so the new value is passed straight to
            // EnableOrDisableBattery. DroneMgr then gets the updated flag together with the
            // current threshold.
            m_AutoLand = !m_AutoLand;
            LinkedManager.EnableOrDisableBattery(m_AutoLand, null, null);
            UpdateToggleButtonSprite(m_AutoLandButton, m_AutoLand);
            GameEntry.Setting.SetBool("AutoLand", m_AutoLand);
            GameEntry.Setting.Save();

            GameEntry.DroneMgr.UpdateMinBattery(m_AutoLand, m_LowPower);
        }

        /// <summary>
        /// If parsing fails, TryParse sets m_LowPower to 0, and the clamp raises it to 5. Examples:
        /// "abc" becomes 5, "120" becomes 90 and "30" stays 30. The field text is rewritten so it
        /// shows the clamped number that was saved and passed on with the current auto-land flag.
        /// </summary>
        private void OnLowPowerInputFieldEndEdit(string value)
        {
            int.TryParse(value, out m_LowPower);
            m_LowPower = Mathf.Clamp(m_LowPower, 5, 90);
            m_LowPowerInputField.text = string.Format("{0}", m_LowPower);
            GameEntry.Setting.SetInt("LowPower", m_LowPower);
            GameEntry.Setting.Save();

            GameEntry.DroneMgr.UpdateMinBattery(m_AutoLand, m_LowPower);
        }

        /// <summary>
        /// Opens the avoidance calibration form straight away, with no drone status check, unlike
        /// the IMU and deviation handlers.
        /// </summary>
        private void OnAvoidanceCalibrateButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.AvoidanceCalibratePanel, null);
        }

        /// <summary>
        /// When a plane is linked and its status is neither Standby nor Driving, a warning tip with
        /// localized string "90025" is shown and the form is not opened. The closure returns true
        /// once 2.5 seconds have passed since the click, and ShowTip receives it as a condition.
        /// With no linked plane the check is skipped.
        /// </summary>
        private void OnIMUCalibrateButtonClickEvent()
        {
            if (LinkedPlane != null)
            {
                if (LinkedPlane.DroneStatus != DroneStatus.Standby && LinkedPlane.DroneStatus != DroneStatus.Driving)
                {
                    var currentTime = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90025"), () =>
                    {
                        var offset = DateTime.Now - currentTime;
                        return offset.TotalSeconds >= 2.5d;
                    }, TipItem.TipsLevel.Warning);
                    return;
                }
            }

            // The null-conditional passes null as the form's user data when no plane is linked.
            GameEntry.UI.OpenUIForm(UIFormId.IMUCalibratePanel, LinkedPlane?.NetDevice);
        }

        /// <summary>
        /// Uses the same status check and 2.5-second tip condition as the IMU handler, but opens
        /// DeviationCalibratePanel with null user data whether or not a plane is linked.
        /// </summary>
        private void OnDeviationCalibrateButtonClickEvent()
        {
            if (LinkedPlane != null)
            {
                if (LinkedPlane.DroneStatus != DroneStatus.Standby && LinkedPlane.DroneStatus != DroneStatus.Driving)
                {
                    var currentTime = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90025"), () =>
                    {
                        var offset = DateTime.Now - currentTime;
                        return offset.TotalSeconds >= 2.5d;
                    }, TipItem.TipsLevel.Warning);
                    return;
                }
            }

            GameEntry.UI.OpenUIForm(UIFormId.DeviationCalibratePanel, null);
        }
    }
}
