/*
 * Shows one base station's state. Initialize looks up the station's info by index in the station
 * module and fills in the ID, status background, battery bar, band, versions and switch icon.
 * UpdatePosition refreshes the coordinate text separately. The modify-ID button raises
 * ModifyIDButtonClickEvent with the ID narrowed to a byte, unless PilotInFlight(true) is true; in
 * that case a localized tip is shown for 2.5 seconds instead. Shutdown clears the texts and drops
 * subscribers.
 */
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class StationItem : MonoBehaviour
    {
        public delegate void ModifyIDButtonClickDelegate(bool enableStationBandGroup, byte stationBandID);

        public event ModifyIDButtonClickDelegate ModifyIDButtonClickEvent;

        [SerializeField] private Image m_Background;
        [SerializeField][Tooltip("基站编号")] private Text m_StationIDText;
        [SerializeField][Tooltip("修改基站编号按钮")] private Button m_ModifyIDButton;
        [Header("基站电量")]
        [SerializeField] private Image m_PowerBackground;
        [SerializeField] private Image m_PowerImage;
        [SerializeField] private Text m_PowerText;
        [Header("基站信息")]
        [SerializeField] private Text m_WiFiBandText;
        [SerializeField] private Text m_HardwareVersionText;
        [SerializeField] private Text m_SoftwareVersionText;
        [SerializeField] private Text m_UUIDNameText;
        [SerializeField] private Text m_PositionText;
        [Header("基站广播开关")]
        [SerializeField] private Button m_StationSwitchButton;
       
        private Color m_GreenPowerColor = new Color(134 / 255.0f, 244 / 255.0f, 222 / 255.0f, 1.0f);
        private Color m_YellowPowerColor = new Color(1.0f, 198 / 255.0f, 60 / 255.0f, 1.0f);
        private Color m_RedPowerColor = new Color(245 / 255.0f, 85 / 255.0f, 85 / 255.0f, 1.0f);
        private bool m_StationSwitchOff = false;
        /// <summary>
        /// This is the index passed to Initialize, which also indexes StationInfos, and it is
        /// truncated to a byte when the event is raised.
        /// </summary>
        public ushort StationID { get; private set; }

        private void Awake()
        {
            m_ModifyIDButton.onClick.AddListener(OnModifyIDButtonClickEvent);
            m_StationSwitchButton.onClick.AddListener(OnStationSwitchButtonClickEvent);
        }

        private void OnModifyIDButtonClickEvent()
        {
            if( GameEntry.DroneMgr.PilotInFlight(true) == true)
            {
                string content = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }
            ModifyIDButtonClickEvent?.Invoke(false, (byte)StationID);
        }
        private void OnStationSwitchButtonClickEvent()
        {
        }
        public void Initialize(int index, Sprite cyanSprite, Sprite graySprite, Sprite redSprite, Sprite switchOnSprite, Sprite switchOffSprite)
        {
            StationID = (ushort)index;
            m_StationIDText.text = $"{StationID}";
            // Station 0's ID cannot be modified.
            m_ModifyIDButton.interactable = StationID != 0;
            var stationInfo = GameEntry.StationModule.UWBSystemInfos.StationInfos[index];
            byte stationStatus = stationInfo.Status;
            // The top bit of the status byte is the connected flag, and the low seven bits are the
            // battery level, capped at 100. Example: 0xB2 means connected with power 50.
            bool connected = (stationStatus >> 7 & 0x01) == 0x01;
            int power = Mathf.Clamp((stationStatus & 0x7F), 0, 100);
           // 定位中获取的5个状态
            var (bandCorrect, heightCorrect, posNormal, configNormal, online) = GameEntry.StationModule.CheckStationStatus(StationID);
            bool allOk = bandCorrect && heightCorrect && posNormal && configNormal && online;
            // A disconnected station is always gray. A connected one is cyan only when all five
            // checks pass and red otherwise.
            m_Background.overrideSprite = connected ? (allOk ? cyanSprite : redSprite) : graySprite;
            UpdatePowerImageSprite(power, connected);
            m_WiFiBandText.text = string.Format("{0}: {1}", GameEntry.Localization.GetString("63210"), GameEntry.StationModule.CurrentBand);
            // If the software version is missing or does not have exactly four parts, it is shown
            // as 0.0.0.0.
            string version= stationInfo.UWBSoftwareVersion==null||stationInfo.UWBSoftwareVersion.Length!=4?
                "0.0.0.0": string.Format("{0}.{1}.{2}.{3}", stationInfo.UWBSoftwareVersion[0]
                , stationInfo.UWBSoftwareVersion[1], stationInfo.UWBSoftwareVersion[2], stationInfo.UWBSoftwareVersion[3]);
            m_HardwareVersionText.text = string.Format("{0}: V{1}", GameEntry.Localization.GetString("63211"),stationInfo.UWBHardwareVersion);
            m_SoftwareVersionText.text = GameEntry.Localization.GetString("63212") + ": V" + version;
            m_UUIDNameText.text = $"UUID: {20250407140130}";
            // A Reserved value of 0 is shown as switched off.
            m_StationSwitchOff = stationInfo.Reserved == 0;
            m_StationSwitchButton.image.overrideSprite = m_StationSwitchOff ? switchOffSprite : switchOnSprite;
        }

        public void Shutdown()
        {
            ModifyIDButtonClickEvent = null;
            m_StationIDText.text = null;
            m_WiFiBandText.text = null;
            m_HardwareVersionText.text = null;
            m_SoftwareVersionText.text = null;
            m_UUIDNameText.text = null;
            m_StationSwitchOff = false;
        }

        private void UpdatePowerImageSprite(int power, bool connected = true)
        {
            if (!connected)
            {
                // A disconnected station gets a translucent gray background, an empty bar and no
                // text.
                m_PowerBackground.color = new Color(200 / 255.0f, 200 / 255.0f, 200 / 255.0f, 120 / 255.0f);
                m_PowerImage.fillAmount = 0f;
                m_PowerText.text = null;
                return;
            }
            m_PowerBackground.color = Color.white;
            m_PowerImage.fillAmount = power / 100f;
            // Power of 50 or more is green, 30 to 49 is yellow, and below 30 is red. Example: 35
            // gives fill 0.35 in yellow.
            m_PowerImage.color = power >= 50 ? m_GreenPowerColor : power >= 30 ? m_YellowPowerColor : m_RedPowerColor;
            m_PowerText.text = $"{power}";
        }

        public void UpdatePosition(Vector3 position)
        {
            m_PositionText.text = $"x:{position.x}\ny:{position.y}\nz:{position.z}";
        }
    }
}
