/*
 * Displays one networked drone as a formation list row and works out whether it is ready.
 * Initialize binds a NetDevice and the multi-select flag. The owner then calls OnUpdate with three
 * fleet-level results, and OnUpdate draws battery and plane ID, runs the device's sensor,
 * location, temperature, storage and activation checks, and sets the public status flags and the
 * status icon. Clicks set or toggle Selected and raise InfoButtonClickEvent. With no device bound,
 * OnUpdate clears every flag and shows the empty icon. Shutdown unbinds the device.
 */
using GameFramework;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 编队列表项
    /// </summary>
    public class FormationItem : MonoBehaviour
    {
        #region 序列化字段
        #region 背景按钮
        [SerializeField]
        [Tooltip("默认背景图标")]
        private Sprite m_DefaultBgSprite;
        [SerializeField]
        [Tooltip("选中后的背景图标")]
        private Sprite m_SelectedBgSprite;
        [SerializeField]
        [Tooltip("飞机状态正常图标")]
        private Sprite m_NormalSprite;
        [SerializeField]
        [Tooltip("飞机状态异常图标")]
        private Sprite m_AbnormalSprite;
        [SerializeField]
        [Tooltip("没有飞机连接图标")]
        private Sprite m_NoneSprite;
        #endregion
        #region 设备信息
        [Header("设备信息")]
        [SerializeField]
        private Button m_BackgroundButton;
        [SerializeField]
        private Image m_StatusImage;
        #endregion
        #region 电量信息
        [SerializeField]
        private Text m_PlaneIdText;
        [SerializeField]
        private Image m_PowerBackground;
        [SerializeField]
        private Image m_PowerImage;
        [SerializeField]
        private Text m_PowerText;
        #endregion
        #endregion
        #region 声明属性
        public NetDevice NetDevice { get; private set; }
        /// <summary>
        /// These pass-through properties return 0 or null while no device is bound.
        /// </summary>
        public ushort PlaneID => NetDevice != null ? NetDevice.PlaneID : (ushort)0;
        public string SN => NetDevice?.SN;
        public ushort SystemVersion => NetDevice != null ? NetDevice.SystemVersion : (ushort)0;
        public ushort FirmwareVersion => NetDevice != null ? NetDevice.FirmwareVersion : (ushort)0;
        public string DanceFileID => NetDevice?.DanceFileID;
        public byte DroneStatus => NetDevice != null ? NetDevice.DroneStatus : (byte)0;
        /// <summary>
        /// Set by clicks or by the owner, but the background sprite follows it only on the next
        /// OnUpdate.
        /// </summary>
        public bool Selected { get; set; }
        public bool HardwareStatus { get; private set; }
        public bool NormalStatus { get; private set; }
        public bool SameFirmwareVersion { get; private set; }
        public bool SameDanceName { get; private set; }
        public bool LocationNormal { get; private set; }
        /// <summary>
        /// Set from outside; true forces the abnormal icon. Only an unbound OnUpdate or Shutdown
        /// clears it.
        /// </summary>
        public bool UploadDanceFailure { get; set; }
        public bool NormalBattery { get; private set; }
        /// <summary>
        /// Chooses how a click changes Selected; set only by Initialize.
        /// </summary>
        private bool m_MultiSelect;
        #endregion

        #region 委托函数声明
        public delegate void InfoButtonClickDelegate(FormationItem formationItem);
        #endregion

        #region 事件
        public event InfoButtonClickDelegate InfoButtonClickEvent;
        #endregion
        private void Awake()
        {
            // Awake runs once per component, so only one listener is added.
            m_BackgroundButton.onClick.AddListener(OnBackgroundButtonClickEvent);
        }
        /// <summary>
        /// 背景按钮点击事件
        /// </summary>
        private void OnBackgroundButtonClickEvent()
        {
            // In multi-select mode a click toggles Selected and raises the event only when the row
            // becomes selected, so deselecting is silent. In single mode every click selects the
            // row and raises the event, even if it was already selected.
            if (m_MultiSelect)
            {
                Selected = !Selected;
                if (Selected)
                {
                    InfoButtonClickEvent?.Invoke(this);
                }
            }
            else
            {
                Selected = true;
                InfoButtonClickEvent?.Invoke(this);
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize(NetDevice netDevice, bool multiSelect)
        {
            NetDevice = netDevice;
            m_MultiSelect = multiSelect;
        }
        //绿色
        private Color m_GreenPowerColor = new Color(0.5255f, 0.9569f, 0.8706f, 1f);
        //黄色
        private Color m_YellowPowerColor = new Color(1f, 0.7765f, 0.2353f, 1f);
        //红色
        private Color m_RedPowerColor = new Color(0.9608f, 0.3333f, 0.3333f, 1);
        /// <summary>
        /// 刷新
        /// </summary>
        public void OnUpdate(bool normalStatus, bool sameFirmwareVersion, bool sameDanceName)
        {
            if (NetDevice == null)
            {
                // An unbound slot reports every check as failed, so owners that read these flags
                // treat it as not ready.
                NormalBattery = HardwareStatus = LocationNormal = SameDanceName = SameFirmwareVersion = NormalStatus = UploadDanceFailure = m_MultiSelect = false;
                m_StatusImage.overrideSprite = m_NoneSprite;
                m_BackgroundButton.image.overrideSprite = m_DefaultBgSprite;
                m_PlaneIdText.text = null;
                // Calls SetActive only when the state actually changes.
                if (m_PowerBackground.gameObject.activeSelf) m_PowerBackground.gameObject.SetActive(false);
                return;
            }
            NormalStatus = normalStatus;
            SameFirmwareVersion = sameFirmwareVersion;
            SameDanceName = sameDanceName;
            m_BackgroundButton.image.overrideSprite = Selected ? m_SelectedBgSprite : m_DefaultBgSprite;
            if (!m_PowerBackground.gameObject.activeSelf) m_PowerBackground.gameObject.SetActive(true);
            m_PowerBackground.color = Color.white;
            byte batteryVolume = NetDevice.BatteryVolume;
            // BatteryVolume is read as a percentage, for example 75 gives a fill of 0.75 in green,
            // 40 gives yellow and 29 gives red. Image.fillAmount clamps values above 100 to a full
            // bar.
            m_PowerImage.fillAmount = batteryVolume / 100f;
            m_PowerImage.color = batteryVolume >= 50 ? m_GreenPowerColor : batteryVolume >= 30 ? m_YellowPowerColor : m_RedPowerColor;
            m_PowerText.text = Utility.Text.Format("{0}", batteryVolume);
            m_PlaneIdText.text = Utility.Text.Format("{0}", NetDevice.PlaneID);
            //1.飞机状态
            bool flyingStatus = NetDevice.DroneStatus == 0;
            //2.软件版本不为0
            bool verifyCurrentVersion = NetDevice.FirmwareVersion != 0;
            //3.飞机电量大于10
            bool verifyBatteryVolume = NetDevice.BatteryVolume >= 10;
            //4.IMU传感器
            bool imuStatus = NetDevice.IMUStatus();
            //5.光流传感器
            bool flowStatus = NetDevice.FlowStatus();
            //6.气压传感器
            bool pressureStatus = NetDevice.PressureStatus();
            //7.TOF传感器
            bool tofStatus = NetDevice.TOFStatus();
            //8.定位模式
            LocationMode locationMode = GameEntry.Procedure.CurrentProcedure is ProcedureMain procedure ? procedure.LocationMode : LocationMode.QR;
            //9.不是QR定位模式(UWB模式)
            bool notQR = !NetDevice.QRLocationStatus();
            //10.二维码定位模式下在QR定位模式 或者 UWB定位模式(判断UWB信号是否正常)
            LocationNormal = (locationMode == LocationMode.QR && NetDevice.QRLocationStatus()) || (locationMode == LocationMode.UWB && notQR);
            //11.QR定位模式为真 或者 磁场传感器信号
            bool magnetometerStatus = locationMode == LocationMode.QR || NetDevice.MagnetometerStatus();
            //12.温度状态
            bool temperatureStatus = NetDevice.Temperature > 0 && NetDevice.Temperature < 80;
            //13.飞机存储
            long occupied = NetDevice.t231.occupied;
            //是否能够上传
            bool canUpload = NetDevice.t231.capacity - occupied > 512000L;
            //是否激活过
            bool canActivate = false;
            // Activation is looked up by IP address; with no IP, canActivate stays false.
            if (!string.IsNullOrEmpty(NetDevice.IPAddressString))
            {
                GameEntry.DroneMgr.ActivateDict.TryGetValue(NetDevice.IPAddressString, out DroneManager.ActivateInfo activateInfo);
                canActivate = activateInfo.Activate;
            }
            NormalBattery = verifyBatteryVolume;
            // All ten checks must pass. NormalStatus and the two version or dance results from the
            // owner are stored separately and are not part of this flag.
            HardwareStatus = !flyingStatus && verifyCurrentVersion && verifyBatteryVolume && imuStatus && flowStatus && pressureStatus && tofStatus && magnetometerStatus && temperatureStatus && canUpload;
            // The icon is normal only when the owner's check, hardware, location and activation
            // all pass and no dance upload has failed. Activation affects only the icon and is not
            // exposed as a property.
            m_StatusImage.overrideSprite = NormalStatus && HardwareStatus && LocationNormal && !UploadDanceFailure && canActivate ? m_NormalSprite : m_AbnormalSprite;
        }
        /// <summary>
        /// 关闭界面
        /// </summary>
        public void Shutdown()
        {
            // Sprites and texts stay as they are; the next OnUpdate with no device clears them.
            NetDevice = null;
            Selected = m_MultiSelect = UploadDanceFailure = false;
        }
    }
}
