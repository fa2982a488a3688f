/*
 * Shows a status sheet for one drone, passed in as the NetDevice userData when the form opens.
 * Each OnUpdate re-reads the device, or uses default values when there is none, and hands each
 * value to a small Update method. That method writes text, an icon or a fill amount, then swaps
 * the item's background between the normal and warning sprites through UpdateItemBackground. Group
 * visibility follows the app mode, the location mode and developer mode, all checked every frame.
 * The laser and avoidance flags are read from settings only in OnOpen.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class StatusForm : UGuiForm
    {
        /// <summary>
        /// Device whose status is shown. It is set from userData in OnOpen and cleared in OnClose;
        /// while it is null every item shows its default value.
        /// </summary>
        private NetDevice m_NetDevice;

        [SerializeField]
        private Button m_ReturnButton = null;

        [Header("飞机名称")]
        [SerializeField]
        private Text m_DeviceNameText = null;
        
        [SerializeField]
        protected RectTransform m_GridTransform = null;

        [Header("正常和异常图标")]
        [SerializeField]
        private Sprite m_NormalBgSprite = null;
        [SerializeField]
        private Sprite m_WarningBgSprite = null;

        [Header("飞机版本")]
        [SerializeField]
        private Image m_VersionBackground = null;
        [SerializeField]
        private Text m_VersionText = null;
        
        [Header("飞机电量")]
        [SerializeField]
        private Image m_PowerBackground = null;
        [SerializeField]
        private Image m_PowerIcon = null;
        [SerializeField]
        private Text m_PowerText = null;
        /// <summary>
        /// Fill colours for the battery icon, chosen in UpdateDevicePower: green at 50 and above,
        /// yellow from 30 to 49, red below 30.
        /// </summary>
        private Color m_GreenPowerColor = new Color(0.5255f, 0.9569f, 0.8706f, 1.0000f);
        private Color m_YellowPowerColor = new Color(1.0000f, 0.7765f, 0.2353f, 1.0000f);
        private Color m_RedPowerColor = new Color(0.9608f, 0.3333f, 0.3333f, 1.0000f);

        [Header("WiFi信号")]
        [SerializeField]
        private Image m_WiFiSignalBackground = null;
        [SerializeField]
        private Image m_WiFiSignalIcon = null;
        [SerializeField]
        private Sprite m_ConnectedSprite = null;
        [SerializeField]
        private Sprite m_DisconnectSprite = null;

        [Header("IMU")]
        [SerializeField]
        private Image m_IMUBackground = null;

        [Header("激光接收")]
        [SerializeField]
        private RectTransform m_LaserGroup = null;
        [SerializeField]
        private Image m_LaserBackground = null;
        /// <summary>
        /// Read from the DroneLaser setting in OnOpen and used only for the laser item background,
        /// so a setting change appears only after the form is reopened.
        /// </summary>
        private bool m_OpenLaser = false;

        [Header("光流")]
        [SerializeField]
        private Image m_FlowBackground = null;

        [Header("底摄")]
        [SerializeField]
        private RectTransform m_BottomCameraGroup = null;
        [SerializeField]
        private Image m_BottomCameraBackground = null;

        [Header("飞行时长")]
        [SerializeField]
        private Image m_FlightTimeBackground = null;
        [SerializeField]
        private Text m_FlightTimeText = null;
        
        [Header("飞机温度")]
        [SerializeField]
        private Image m_TemperatureBackground = null;
        [SerializeField]
        private Text m_TemperatureText = null;
        
        [Header("存储空间")]
        [SerializeField]
        private Image m_StorageBackground = null;
        [SerializeField]
        private Text m_StorageText = null;

        [Header("TOF")]
        [SerializeField]
        private Image m_TOFBackground = null;

        [Header("磁力计")]
        [SerializeField]
        private RectTransform m_MagnetometerGroup = null;
        [SerializeField]
        private Image m_MagnetometerBackground = null;

        [Header("气压计")]
        [SerializeField]
        private Image m_BarometerBackground = null;

        [Header("红外避障")]
        [SerializeField]
        private Image m_AvoidanceBackground = null;
        /// <summary>
        /// Read from the AutoAvoidance setting in OnOpen; like the laser flag it is not re-read
        /// while the form stays open.
        /// </summary>
        private bool m_AutoAvoidance = false;

        /// <summary>
        /// Frame counter passed by reference to RefreshGridLayoutGroup; reset to 0 in OnOpen so
        /// each opening starts counting afresh.
        /// </summary>
        private int m_UpdateTimes;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Clearing first keeps a single return listener even if OnInit runs again on the same
            // button.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_NetDevice = userData as NetDevice;

            FadeInAlpha(0.3f);

            m_OpenLaser = GameEntry.Setting.GetBool("DroneLaser", false);
            m_AutoAvoidance = GameEntry.Setting.GetBool("AutoAvoidance", false);
            
            m_UpdateTimes = 0;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // The whole sheet is rebuilt every frame instead of on device events, so values track
            // the device without any extra subscription.
            RefreshGridLayoutGroup(m_GridTransform, ref m_UpdateTimes);
            
            UpdateStatusForm();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            
            // Dropping the reference makes any later refresh fall back to the default values.
            m_NetDevice = null;
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }
        
        /// <summary>
        /// 根据飞机状态参数更新本页面信息。
        /// </summary>
        private void UpdateStatusForm()
        {
            // These defaults are what the sheet shows without a device: the localized title,
            // version 0.0.0.0.0.0.0.0, battery 0 (red icon, warning background), 0℃, 0.0G/0.0G,
            // 0.0h and every sensor item in the warning state.
            string title = GameEntry.Localization.GetString("30301");
            ushort systemVersion = 0;       // 控制系统版本
            ushort firmwareVersion = 0;     // 飞机固件版本
            bool imu = false;               // IMU状态
            bool flow = false;              // 光流状态
            bool pressure = false;          // 气压计状态
            bool tof = false;               // TOF状态
            bool bottomCamera = false;      // 底摄状态
            bool magnetometer = false;      // 磁力计状态
            byte battery = 0;               // 电量
            sbyte temperature = 0;          // 温度
            long occupied = 0;              // 飞机存储已使用空间
            long capacity = 0;              // 飞机存储总空间
            float flightTime = 0;           // 飞行时长
            
            // The current procedure is consulted only in Formation mode. Otherwise, or when it is
            // not a ProcedureMain, the location mode counts as QR, so xsk is true only for
            // Formation with UWB.
            bool mode = GameEntry.DroneMgr.CurrentAppMode == AppMode.Formation;
            ProcedureMain procedureMain = mode ? GameEntry.Procedure.CurrentProcedure as ProcedureMain : null;
            LocationMode locationMode = mode && procedureMain != null ? procedureMain.LocationMode : LocationMode.QR;
            bool xsk = locationMode == LocationMode.UWB;

            // The laser group shows outside Formation mode, the bottom camera group only in
            // developer mode and the magnetometer group only when xsk. Each SetActive runs only
            // when the state differs, avoiding a call every frame.
            bool isExperience = !mode;
            if (m_LaserGroup.gameObject.activeSelf != isExperience)
            {
                m_LaserGroup.gameObject.SetActive(isExperience);
            }
            
            bool developer = GameEntry.DroneMgr.DeveloperMode;
            if (m_BottomCameraGroup.gameObject.activeSelf != developer)
            {
                m_BottomCameraGroup.gameObject.SetActive(developer);
            }

            if (m_MagnetometerGroup.gameObject.activeSelf != xsk)
            {
                m_MagnetometerGroup.gameObject.SetActive(xsk);
            }
            
            if (m_NetDevice != null)
            {
                MAVLink.mavlink_report_stats_t trajectoryData = m_NetDevice.t207;
                // With a device present the title becomes the fixed prefix joined with its SN,
                // replacing the localized string.
                title = "1952F090" + m_NetDevice.SN;
                systemVersion = m_NetDevice.SystemVersion;
                firmwareVersion = m_NetDevice.FirmwareVersion;
                imu = m_NetDevice.IMUStatus();      // 飞机IMU状态
                flow = m_NetDevice.FlowStatus();    // 飞机光流状态
                pressure = m_NetDevice.PressureStatus();    // 飞机气压计状态
                tof = m_NetDevice.TOFStatus();      // 飞机TOF状态
                bottomCamera = m_NetDevice.BottomCameraStatus();    // 飞机底摄状态
                magnetometer = m_NetDevice.MagnetometerStatus();    // 飞机磁力计状态
                battery = m_NetDevice.BatteryVolume;        // 飞机电池电量
                temperature = m_NetDevice.Temperature;      // 飞机温度
                occupied = m_NetDevice.t231.occupied;           // 飞机存储已使用空间
                capacity = m_NetDevice.t231.capacity;           // 飞机存储总空间
                // flight_time is divided by 1000 twice, then by 3600. A raw 5,400,000,000 gives
                // 5400 after the first two steps and 1.5 after the last, shown as 1.5h.
                flightTime = trajectoryData.flight_time / 1000f / 1000f / 3600f;    // 飞行时长
            }

            // 更新飞机名称
            UpdateDeviceName(title);
            // 更新系统版本
            UpdateDeviceVersion(systemVersion, firmwareVersion);
            // 更新飞机电量
            UpdateDevicePower(battery);
            // 更新WIFI信号
            UpdateDeviceSignal();
            // Each call below writes only its own widgets, so their order does not affect the
            // result.
            UpdateDeviceIMU(imu);
            UpdateDeviceLaser();
            UpdateDeviceFlow(flow);
            UpdateDeviceFlightTime(flightTime);
            UpdateDeviceTemperature(temperature);
            UpdateDeviceStorage(occupied, capacity);
            UpdateDeviceTOF(tof);
            UpdateBottomCamera(bottomCamera);
            UpdateDeviceMagnetometer(magnetometer);
            UpdateDeviceBarometer(pressure);
            UpdateDeviceAvoidance();
        }

        private void UpdateDeviceName(string title)
        {
            m_DeviceNameText.text = title;
        }

        /// <summary>
        /// Each version is split into four decimal digits by division and remainder. For 1234:
        /// 1234/1000=1, 234/100=2, 34/10=3 and 4, giving 1.2.3.4. For 10000 or more all higher
        /// digits land in the first part, so 12345 gives 12.3.4.5.
        /// </summary>
        private void UpdateDeviceVersion(ushort systemVersion, ushort firmwareVersion)
        {
            // 更新控制系统版本
            int hundred1 = systemVersion / 1000;
            int ten1 = systemVersion % 1000 / 100;
            int single1 = systemVersion % 1000 % 100 / 10;
            int tenth1 = systemVersion % 1000 % 100 % 10;
            string systemText = $"{hundred1}.{ten1}.{single1}.{tenth1}";

            int hundred2 = firmwareVersion / 1000;
            int ten2 = firmwareVersion % 1000 / 100;
            int single2 = firmwareVersion % 1000 % 100 / 10;
            int tenth2 = firmwareVersion % 1000 % 100 % 10;
            string firmwareText = $"{hundred2}.{ten2}.{single2}.{tenth2}";
            
            // Both four-part strings are joined with a dot into one eight-part label; the version
            // item always shows the normal background.
            m_VersionText.text = systemText + "." + firmwareText;
            UpdateItemBackground(true, m_VersionBackground);
        }

        /// <summary>
        /// Battery is treated as a 0 to 100 value. At 45 the icon fills 0.45, turns yellow and
        /// keeps the normal background; at 29 it turns red and the background switches to the
        /// warning sprite.
        /// </summary>
        private void UpdateDevicePower(byte battery)
        {
            // 更新电池电量数值
            m_PowerIcon.fillAmount = battery / 100f;
            m_PowerIcon.color = battery >= 50 ? m_GreenPowerColor : battery >= 30 ? m_YellowPowerColor : m_RedPowerColor;
            m_PowerText.text = $"{battery}";

            UpdateItemBackground(battery >= 30, m_PowerBackground);
        }

        /// <summary>
        /// NetworkAlive true gives the connected sprite and normal background, false the disconnect
        /// sprite and warning background. This does not depend on the selected device.
        /// </summary>
        private void UpdateDeviceSignal()
        {
            // 更新WiFi信号
            bool wifi = GameEntry.DroneMgr.NetworkAlive;
            m_WiFiSignalIcon.overrideSprite = wifi ? m_ConnectedSprite : m_DisconnectSprite;
            UpdateItemBackground(wifi, m_WiFiSignalBackground);
        }

        private void UpdateDeviceIMU(bool sensorsHealth)
        {
            // 更新IMU
            UpdateItemBackground(sensorsHealth, m_IMUBackground);
        }

        /// <summary>
        /// Uses the settings flag read at open, not device data.
        /// </summary>
        private void UpdateDeviceLaser()
        {
            UpdateItemBackground(m_OpenLaser, m_LaserBackground);
        }
        
        private void UpdateDeviceFlow(bool sensorsHealth)
        {
            UpdateItemBackground(sensorsHealth, m_FlowBackground);
        }

        /// <summary>
        /// Formatted with one decimal, so 0.04 hours shows as 0.0h; this item never shows a
        /// warning.
        /// </summary>
        private void UpdateDeviceFlightTime(float flightTime)
        {
            // 更新飞机飞行时间
            m_FlightTimeText.text = $"{flightTime:F1}h";
            UpdateItemBackground(true, m_FlightTimeBackground);
        }

        /// <summary>
        /// Temperature is a signed byte, so anything from -128 to 127 can appear; the background
        /// stays normal at every value.
        /// </summary>
        private void UpdateDeviceTemperature(sbyte temperature)
        {
            // 更新飞机温度
            UpdateItemBackground(true, m_TemperatureBackground);
            m_TemperatureText.text = $"{temperature}℃";
        }

        /// <summary>
        /// Both byte counts are divided by 1,048,576 and shown with one decimal and a G suffix.
        /// Occupied 2,097,152 with capacity 8,388,608 gives 2.0G/8.0G; dividing as double keeps the
        /// fraction.
        /// </summary>
        private void UpdateDeviceStorage(long occupied, long capacity)
        {
            UpdateItemBackground(true, m_StorageBackground);

            int miB = 1024 * 1024;
            double occupiedG = occupied / (double)miB;
            double capacityG = capacity / (double)miB;
            m_StorageText.text = string.Format("{0:F1}G/{1:F1}G", occupiedG, capacityG);
        }

        /// <summary>
        /// Sensor items share one pattern: true keeps the normal background, false shows the
        /// warning sprite.
        /// </summary>
        private void UpdateDeviceTOF(bool sensorsHealth)
        {
            UpdateItemBackground(sensorsHealth, m_TOFBackground);
        }

        private void UpdateBottomCamera(bool sensorsHealth)
        {
            UpdateItemBackground(sensorsHealth, m_BottomCameraBackground);
        }

        private void UpdateDeviceMagnetometer(bool sensorsHealth)
        {
            UpdateItemBackground(sensorsHealth, m_MagnetometerBackground);
        }

        private void UpdateDeviceBarometer(bool sensorsHealth)
        {
            UpdateItemBackground(sensorsHealth, m_BarometerBackground);
        }

        private void UpdateDeviceAvoidance()
        {
            UpdateItemBackground(m_AutoAvoidance, m_AvoidanceBackground);
        }
        
        /// <summary>
        /// Single place that maps a health flag to the background. overrideSprite changes what is
        /// drawn while leaving the Image's assigned sprite untouched.
        /// </summary>
        private void UpdateItemBackground(bool normal, Image itemBackground)
        {
            itemBackground.overrideSprite = normal ? m_NormalBgSprite : m_WarningBgSprite;
        }
    }
}
