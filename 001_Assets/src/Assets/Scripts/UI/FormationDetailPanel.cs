/*
 * Drives the detail panel for one drone in a formation list: Initialize binds it to a
 * FormationItem and resets per-open state, OnUpdate refreshes every readout from that item's
 * NetDevice, and Shutdown clears the device and hides the panel. Button handlers either send
 * MAVLink commands over TCP (location switch, LED, take-off or landing, reboot, plane ID change)
 * or open other UI forms for status and calibration. Most handlers refuse to act while the
 * device's DroneStatus is anything but 0x00 or 0x02, showing a localized busy tip instead. Closing
 * is requested through CloseFormationDetailPanelEvent, which OnUpdate raises when the device
 * disappears or disconnects, and which reboot and ID change raise after sending. The ID editor
 * shares m_NewPlaneId, where -1 means no accepted value, so Confirm sends only after
 * OnNewIdInputFieldEndEdit has accepted one.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;
using CommunicationMgr;
using static GameMain.DroneManager;

namespace GameMain
{
    /// <summary>
    /// 编队飞行详细面板
    /// </summary>
    public class FormationDetailPanel : MonoBehaviour
    {
        /// <summary>
        /// Device the panel is bound to; assigned in Initialize, overwritten on every OnUpdate and
        /// nulled by Shutdown. It can be null, so handlers that send commands check it first, while
        /// the form-opening handlers pass it through as is.
        /// </summary>
        private NetDevice m_NetDevice;
        
        // 设备编号
        [SerializeField]
        [Tooltip("飞机编号")]
        private Text m_PlaneIdText;
        [SerializeField]
        [Tooltip("修改飞机编号按钮")]
        private Button m_ModifyButton;
        [SerializeField]
        [Tooltip("飞机电量背景")]
        private Image m_PowerBackground;
        [SerializeField]
        [Tooltip("飞机电量图标")]
        private Image m_PowerImage;
        [SerializeField]
        [Tooltip("飞机电量数字")]
        private Text m_PowerText;
        [SerializeField]
        [Tooltip("检测是否可以编队飞行")]
        private Text m_DetectText;
        [SerializeField]
        [Tooltip("飞机激活状态")]
        private Text m_ActivateText;
        
        // 硬件状态
        [Header("硬件状态")]
        [SerializeField]
        private Button m_StatusButton;
        [SerializeField]
        private Text m_StatusButtonText;
        
        // 固件版本
        [Header("固件版本")]
        [SerializeField]
        private Text m_FirmwareVersionText;
        
        // 基站版本
        [Header("基站版本")]
        [SerializeField]
        private RectTransform m_StationVersionGroup;
        [SerializeField]
        private Text m_StationVersionText;
        
        // 舞步名称
        [Header("舞步名称")]
        [SerializeField]
        private Text m_DanceNameText;
        
        // 设备定位
        [Header("定位")]
        [SerializeField]
        private Button m_LocationButton;
        [SerializeField]
        private Animator m_RefreshingAnimator;
        [SerializeField]
        private Image m_LocationStatusImage;
        [SerializeField]
        private Sprite m_LocationQRGreenSprite;
        [SerializeField]
        private Sprite m_LocationQRRedSprite;
        [SerializeField]
        private Sprite m_LocationUWBGreenSprite;
        [SerializeField]
        private Sprite m_LocationUWBRedSprite;
        
        /// <summary>
        /// 定位模式
        /// </summary>
        private LocationMode m_LocationMode = LocationMode.QR;
        
        /// <summary>
        /// 按钮点击次数
        /// </summary>
        private byte m_LocationButtonClickNumbers;
        
        /// <summary>
        /// 刷新时间
        /// </summary>
        private DateTime m_RefreshingDateTime;
        
        // 设备灯光
        [Header("飞机灯光")]
        [SerializeField]
        private Button m_LightButton;
        [SerializeField]
        private Sprite m_ToggleOnSprite;
        [SerializeField]
        private Sprite m_ToggleOffSprite;
        /// <summary>
        /// Local LED state, seeded from RGBStatus == 1 in Initialize and flipped on each light
        /// click; OnUpdate never re-reads it from the device.
        /// </summary>
        private bool m_LightOn;
        
        // 设备校准
        [Header("IMU校准")]
        [SerializeField]
        private Button m_CalibrateButton;
        
        // 磁力计校准
        [Header("磁力计校准")]
        [SerializeField]
        private RectTransform m_MagnetometerGroup;
        [SerializeField]
        private Button m_MagnetometerButton;
        
        // 设备起飞
        [Header("起飞降落")]
        [SerializeField]
        private Button m_TakeOffButton;
        [SerializeField]
        private Text m_TakeOffButtonText;
        [SerializeField]
        private Sprite m_TakeOffSprite;
        [SerializeField]
        private Sprite m_LandSprite;
        /// <summary>
        /// True while the device counts as flying; OnUpdate derives it from DroneStatus, and the
        /// take-off button reads it to choose between landing and taking off.
        /// </summary>
        private bool m_TakeOff;
        
        // 重启飞机
        [Header("重启飞机")]
        [SerializeField]
        private Button m_RebootButton;  
        
        // 修改编号面板
        [Header("修改编号面板")]
        [SerializeField]
        private RectTransform m_ModifyPlaneIdPanel;
        [SerializeField]
        private InputField m_NewIdInputField;
        /// <summary>
        /// Candidate new ID, with -1 meaning nothing valid has been entered; it is reset by
        /// UpdateModifyPlaneIdPanel and by any rejected input.
        /// </summary>
        private Int16 m_NewPlaneId;
        [SerializeField]
        private Text m_TipsText;
        /// <summary>
        /// The tip tween in flight, killed before each new tip so two fading messages never overlap
        /// on m_TipsText.
        /// </summary>
        private Tween m_TipsTween;
        [SerializeField]
        private Button m_CancelButton;
        [SerializeField]
        private Button m_ConfirmButton;

        /// <summary>
        /// Shortcut to the shared drone manager, used for the UDP plane list and the in-flight
        /// check.
        /// </summary>
        private DroneManager DroneManager
        {
            get { return GameEntry.DroneMgr; }
        }
        
        /// <summary>
        /// Listeners are registered once in Awake, so every handler below stays wired for the
        /// component's lifetime, whether or not a device is bound.
        /// </summary>
        private void Awake()
        {
            m_ModifyButton.onClick.AddListener(OnModifyButtonClickEvent);
            m_StatusButton.onClick.AddListener(OnStatusButtonClickEvent);
            m_LocationButton.onClick.AddListener(OnLocationButtonClickEvent);
            m_LightButton.onClick.AddListener(OnLightButtonClickEvent);
            m_CalibrateButton.onClick.AddListener(OnCalibrateButtonClickEvent);
            m_MagnetometerButton.onClick.AddListener(OnMagnetometerButtonClickEvent);
            m_TakeOffButton.onClick.AddListener(OnTakeOffButtonClickEvent);
            m_RebootButton.onClick.AddListener(OnRebootButtonClickEvent);
            m_NewIdInputField.onEndEdit.AddListener(OnNewIdInputFieldEndEdit);
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }

        #region 事件回调
        
        private void OnModifyButtonClickEvent()
        {
            // Any DroneStatus other than 0x00 or 0x02 is treated as busy. With no device bound,
            // the check is skipped and the ID panel still opens.
            if(m_NetDevice != null && m_NetDevice.DroneStatus != 0x00 && m_NetDevice.DroneStatus != 0x02)
            {
                DateTime beginTime = DateTime.Now;
                //设备繁忙
                string message = GameEntry.Localization.GetString("90025");
                // The predicate captures beginTime, so it turns true 2.5 seconds after the click;
                // the same pattern is used for every tip in this class.
                GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >= 2.5f),
                    TipItem.TipsLevel.Warn);
                return;
            }
            UpdateModifyPlaneIdPanel(true);
        }

        private void OnStatusButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.FormationDeviceStatusForm, m_NetDevice);
        }
        
        private void OnLocationButtonClickEvent()
        {
            // The flag sent is whether the current mode is QR; it is computed before the guards,
            // but the message is only sent if every guard passes.
            bool enableQR = m_LocationMode == LocationMode.QR;
            if (m_NetDevice == null)
            {
                Debug.LogError($"当前未选中任何设备,不能开启/关闭二维码定位! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            if(m_NetDevice.DroneStatus != 0x00 && m_NetDevice.DroneStatus != 0x02)
            {
                DateTime beginTime = DateTime.Now;
                //设备繁忙
                string message = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >= 2.5f),
                    TipItem.TipsLevel.Warn);
                return;
            }
            if (m_LocationMode == LocationMode.QR)
            {
                //二维码定位,开启次数限制
                if (m_LocationButtonClickNumbers >= 3)
                {
                    DateTime beginTime = DateTime.Now;
                    //今日授权次数已达上限，请联系供应商!
                    string message = GameEntry.Localization.GetString("60121");
                    GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >= 2.5f),
                        TipItem.TipsLevel.Warn);
                    return;
                }

                // Only QR-mode sends are counted. Initialize resets the counter to 0, so at most 3
                // QR sends are allowed per opening; the fourth shows the limit tip and sends
                // nothing.
                m_LocationButtonClickNumbers += 1;
            }
            
            //切换模式成功后，1秒内，刷新定位按钮禁用
            m_RefreshingDateTime = DateTime.Now.AddSeconds(m_RefreshingTimeOut);
            
            //发送切换定位方式的指令
            ushort planeId = m_NetDevice.PlaneID;
            // After this send, RefreshLocationStatus sees m_RefreshingDateTime in the future and
            // disables the location button and plays the refresh animation until it passes.
            TCP.SendMavlinkMsg(
                MavLink.Plane_Cmd_SWITCH_QR(enableQR, planeId),
                m_NetDevice, false);
        }

        private void OnLightButtonClickEvent()
        {
            // The state and sprite flip before the null check, so with no device the toggle
            // changes visually but nothing is sent.
            m_LightOn = !m_LightOn;
            UpdateLightButtonSprite(m_LightButton, m_LightOn);
            if (m_NetDevice != null)
            {
                ushort planeId = m_NetDevice.PlaneID;
                // The plane ID is passed for both ID arguments, so the LED command addresses only
                // this one plane.
                TCP.SendMavlinkMsg(m_LightOn
                        ? MavLink.GetFormationCmd_ENABLE_LED(planeId, planeId)
                        : MavLink.GetFormationCmd_DISABLE_LED(planeId, planeId), m_NetDevice, true);
            }
        }

        private void OnCalibrateButtonClickEvent()
        {
            // Same busy rule as the other handlers; with no device the IMU calibration form still
            // opens and receives a null device.
            if(m_NetDevice != null && m_NetDevice.DroneStatus != 0x00 && m_NetDevice.DroneStatus != 0x02)
            {
                DateTime beginTime = DateTime.Now;
                //设备繁忙
                string message = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >= 2.5f),
                    TipItem.TipsLevel.Warn);
                return;
            }
            // Calibration itself happens in the opened form; this panel only passes the device
            // along.
            GameEntry.UI.OpenUIForm(UIFormId.FormationIMUCalibrationSelectForm, m_NetDevice);
        }

        private void OnMagnetometerButtonClickEvent()
        {
            if(m_NetDevice != null && m_NetDevice.DroneStatus != 0x00 && m_NetDevice.DroneStatus != 0x02)
            {
                DateTime beginTime = DateTime.Now;
                //设备繁忙
                string message = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >= 2.5f),
                    TipItem.TipsLevel.Warn);
                return;
            }
            // The magnetometer group is only visible in UWB mode (see Initialize), so in practice
            // this runs only with a UWB location mode.
            GameEntry.UI.OpenUIForm(UIFormId.FormationMagnetometerCalibrationForm, m_NetDevice);
        }

        private void OnTakeOffButtonClickEvent()
        {
            if (m_NetDevice == null)
            {
                Debug.LogError("当前未选中任何设备,不能起飞飞机!");
                return;
            }

            // The firmware check applies only to take-off; landing is always sent. When the
            // manager reports that a forced firmware download and upgrade is needed, the command
            // is skipped.
            if (!m_TakeOff)
            {
                //起飞飞机 检测飞控版本,如果不合理,强制下载升级
                if (GameEntry.DroneMgr.ForceDownloadAndUpgradePilotFirmware(new[] {m_NetDevice}))
                {
                    // Returns without any tip here; any feedback for the upgrade comes from the
                    // drone manager call.
                    return;
                }
            }
            ushort planeId = m_NetDevice.PlaneID;
            // m_TakeOff reflects the last OnUpdate, so a flying drone gets LAND and a grounded one
            // gets one-key take-off, both in Program mode and addressed to this plane alone.
            MAVLink.mavlink_formation_cmd_t formation_TakeOff_or_Land = m_TakeOff
                ? MavLink.GetFormationCmd_LAND(FormationCmdMode.Program, planeId, planeId, 0)
                : MavLink.GetFormationCmd_OneKeyTakeoff(100, 0, FormationCmdMode.Program, 0, planeId, planeId, 0);
            
            TCP.SendMavlinkMsg(formation_TakeOff_or_Land, m_NetDevice, true);
            
            DateTime beginTime = DateTime.Now;
            // The tip key follows the same m_TakeOff value that chose the command, so the message
            // always matches what was sent.
            string message = m_TakeOff ? GameEntry.Localization.GetString("60076") : GameEntry.Localization.GetString("62009");
            GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >=  2.5f), TipItem.TipsLevel.Warn);
        }
        
        private void OnRebootButtonClickEvent()
        {
            if (m_NetDevice == null)
            {
                Debug.LogError("当前未选中任何设备，重启无效!");
                // With no device there is nothing to reboot, so the panel asks its owner to close
                // instead of staying open.
                CloseFormationDetailPanelEvent?.Invoke();
                return;
            }
            if(m_NetDevice.DroneStatus != 0x00 && m_NetDevice.DroneStatus != 0x02)
            {
                DateTime beginTime = DateTime.Now;
                //设备繁忙
                string message = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowTip(message, () => ((DateTime.Now - beginTime).TotalSeconds >= 2.5f),
                    TipItem.TipsLevel.Warn);
                return;
            }
            ushort planeId = m_NetDevice.PlaneID;
            // The reboot is refused while busy, like the other device commands; once it is sent,
            // the panel closes, because the device is about to drop out.
            TCP.SendMavlinkMsg(MavLink.Plane_Cmd_SHUTDOWN_REBOOT(0, planeId), m_NetDevice, true);
            
            DateTime beginTime2 = DateTime.Now;
            //正在重启
            string message2 = GameEntry.Localization.GetString("60077");
            GameEntry.ShowMessageMgr.ShowTip(message2, () => ((DateTime.Now - beginTime2).TotalSeconds >= 2.5f), TipItem.TipsLevel.Warn);
            
            // Raised after the tip is queued so the message stays visible after the panel is gone.
            CloseFormationDetailPanelEvent?.Invoke();
        }

        /// <summary>
        /// 输入新的飞机ID
        /// </summary>
        /// <param name="value"></param>
        private void OnNewIdInputFieldEndEdit(string value)
        {
            // A failed parse leaves planeId at 0, so text such as "abc" is treated as 0 rather
            // than rejected.
            int.TryParse(value, out var planeId);
            // Limits the ID to 0–999; for example, "1500" becomes 999 and "-7" becomes 0 before
            // the checks below.
            planeId = Mathf.Clamp(planeId, 0, 999);
            //检查Id是否可用
            if (planeId == m_NetDevice.PlaneID)
            {
                //输入失败,不做更新,失败提示,编号未修改
                m_NewIdInputField.text = null;
                // Entering the current ID is rejected: the field is cleared and -1 makes Confirm
                // refuse.
                m_NewPlaneId = -1;
                
                m_TipsTween?.Kill();
                string message2 = GameEntry.Localization.GetString("60037");
                // Shows the localized failure text, fading over 2 seconds.
                m_TipsTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, message2, 2);
            }
            else
            {
                //输入值不能和其他设备的值一样
                if (ExistPlaneId((short)planeId))
                {
                    m_NewIdInputField.text = null;
                    m_NewPlaneId = -1;
                    
                    m_TipsTween?.Kill();
                    //Id有重复，编号{0}已在本次编队飞行中，请重新输入
                    string message3 = string.Format(GameEntry.Localization.GetString("60038"), planeId);
                    m_TipsTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, message3, 2);
                }
                else
                {
                    // Writes the clamped value back, so the field shows, for example, 999 when
                    // 1500 was typed, and stores it as the ID that Confirm will send.
                    m_NewIdInputField.text = $"{planeId}";
                    m_NewPlaneId = (Int16)planeId;
                }
            }
        }
        
        //检查planeId是否存在Udp飞机中
        private bool ExistPlaneId(Int16 planeId)
        {
            // With zero or one entries in the UDP plane dictionary, no duplicate is possible and
            // the scan is skipped.
            if (DroneManager.UdpPlaneDict.Count <= 1) return false;
            foreach (KeyValuePair<string,LinkedPlane> kv in DroneManager.UdpPlaneDict)
            {
                LinkedPlane linkedPlane = kv.Value;
                // Entries with no plane or no NetDevice are ignored; any remaining plane carrying
                // the same ID makes the new ID a duplicate.
                if (linkedPlane != null && linkedPlane.NetDevice != null && linkedPlane.PlaneID == planeId) return true;
            }
            return false;
        }
        
        private void OnCancelButtonClickEvent()
        {
            UpdateModifyPlaneIdPanel(false);
        }

        private void OnConfirmButtonClickEvent()
        {
            // The panel opens with the current ID in the field but m_NewPlaneId at -1, so
            // confirming without an accepted edit shows the tip and sends nothing.
            if (string.IsNullOrEmpty(m_NewIdInputField.text) || m_NewPlaneId < 0)
            {
                m_TipsTween?.Kill();
                string message = GameEntry.Localization.GetString("60039");
                m_TipsTween =  DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, message, 2);
                return;
            }

            // The message carries the old and new IDs; the panel is then reset and closed without
            // waiting for a reply, so the new ID appears only when the list data changes.
            TCP.SendMavlinkMsg(MavLink.GetFormationCmd_CHANGE_ID(m_NetDevice.PlaneID, m_NewPlaneId), m_NetDevice, true);
            UpdateModifyPlaneIdPanel(false);
            
            // Closing here means the owner re-initializes the panel on the next open, so stale ID
            // state does not survive.
            CloseFormationDetailPanelEvent?.Invoke();
        }
        
        #endregion
        
        /// <summary>
        /// 飞机电量状态, 绿色
        /// </summary>
        private Color m_GreenPowerColor = new Color(0.5255f, 0.9569f, 0.8706f, 1);
        /// <summary>
        /// 飞机电量状态，黄色
        /// </summary>
        private Color m_YellowPowerColor = new Color(1, 0.7765f, 0.2353f, 1);
        /// <summary>
        /// 飞机电量状态，红色
        /// </summary>
        private Color m_RedPowerColor = new Color(0.9608f, 0.3333f, 0.3333f, 1);
        /// <summary>
        /// Seconds the location button stays disabled after a switch command; added to DateTime.Now
        /// in OnLocationButtonClickEvent.
        /// </summary>
        private readonly float m_RefreshingTimeOut = 1f;

        /// <summary>
        /// 关闭飞机详细信息面板代理
        /// </summary>
        public delegate void CloseFormationDetailPanelDelegete();
        /// <summary>
        /// 关闭飞机详细信息面板事件
        /// </summary>
        public event CloseFormationDetailPanelDelegete CloseFormationDetailPanelEvent;


        /// <summary>
        /// 初始化飞机详细信息面板
        /// </summary>
        /// <param name="locationMode"></param>
        /// <param name="formationItem"></param>
        public void Initialize(LocationMode locationMode, FormationItem formationItem)
        {
            // Per-opening state is reset before the null check, so even a failed open clears the
            // QR click count and the refresh window.
            m_LocationMode = locationMode;
            m_LocationButtonClickNumbers = 0;
            m_RefreshingDateTime = DateTime.MinValue;
            if (formationItem == null)
            {
                Debug.LogError("打开飞机详细信息面板失败!");
                // A null item hides the panel and leaves m_NetDevice as it was.
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            NetDevice netDevice = formationItem.NetDevice;
            m_NetDevice = netDevice;
            // The light toggle starts from the device's RGBStatus; with no device it starts off.
            m_LightOn = netDevice != null && netDevice.RGBStatus == 1;
            UpdateLightButtonSprite(m_LightButton, m_LightOn);
            UpdateModifyPlaneIdPanel(false);
            
            // 基站模式
            bool uwbMode = locationMode == LocationMode.UWB;
            // The station version and magnetometer rows only make sense with base stations, so
            // they are shown only in UWB mode.
            m_StationVersionGroup.gameObject.SetActive(uwbMode);
            m_MagnetometerGroup.gameObject.SetActive(uwbMode);

            // Without a device, the take-off button is reset to its grounded look and the dance
            // name is left untouched.
            if (netDevice == null)
            {
                m_TakeOff = false;
                RefreshTakeOffButtonRaycastTarget(m_TakeOff);
                return;
            }
            
            // 设备舞步Name或fileId
            string danceFileId = formationItem.DanceFileID;
            DanceStepInfo[] danceStepInfos = GameEntry.ExternalData.FullDanceStepInfos;

            // No file ID means no dance is assigned, so the name is cleared.
            if (string.IsNullOrEmpty(danceFileId))
            {
                m_DanceNameText.text = null;
                return;
            }

            // When the dance list is not loaded, the raw file ID is shown so the field is never
            // blank for an assigned dance.
            if (danceStepInfos == null || danceStepInfos.Length == 0)
            {
                // 兜底逻辑，直接显示 fileId
                m_DanceNameText.text = danceFileId;
                return;
            }

            // 查找匹配的舞步信息
            int index = Array.FindIndex(danceStepInfos, info => info.fileId == danceFileId);
            // FindIndex returns -1 when no entry has this fileId, which falls back to showing the
            // ID itself.
            if (index < 0)
            {
                // 兜底逻辑，直接显示 fileId
                m_DanceNameText.text = danceFileId;
                return;
            }

            DanceStepInfo danceStepInfo = danceStepInfos[index];
            string danceFileName = GameEntry.ExternalData.GetDanceStepName(danceStepInfo);
            // For example, fileId "A1" whose entry has an empty name still shows "A1".
            m_DanceNameText.text = string.IsNullOrEmpty(danceFileName) ? danceFileId : danceFileName; // 优先使用 fileName，否则使用 fileId
        }


        /// <summary>
        /// 刷新飞机详细信息
        /// </summary>
        /// <param name="locationMode"></param>
        /// <param name="formationItem"></param>
        public void OnUpdate(LocationMode locationMode, FormationItem formationItem)
        {
            m_LocationMode = locationMode;
            // Closing is requested rather than done here; a ConncetState of 0 is treated as
            // disconnected, and in that case no field is refreshed.
            if (formationItem == null || formationItem.NetDevice == null || formationItem.NetDevice.ConncetState == 0)
            {
                CloseFormationDetailPanelEvent?.Invoke();
                return;
            }

            m_NetDevice = formationItem.NetDevice;
            m_PlaneIdText.text = string.Format(GameEntry.Localization.GetString("60025"), m_NetDevice.PlaneID);
            
            // The item passes the check only if both its hardware and normal status flags are
            // true; failure is shown in red.
            bool detect = formationItem.HardwareStatus && formationItem.NormalStatus;
            m_DetectText.text = detect ? GameEntry.Localization.GetString("60006") : GameEntry.Localization.GetString("60005");
            m_DetectText.color = detect ? Color.white : Color.red;
            
            bool activate = false;
            // Activation is looked up by IP string; a device with no IP is shown as not activated.
            if (!string.IsNullOrEmpty(m_NetDevice.IPAddressString))
            {
                GameEntry.DroneMgr.ActivateDict.TryGetValue(m_NetDevice.IPAddressString, out ActivateInfo activateInfo);
                activate = activateInfo.Activate;
            }
            // An activated device shows nothing; otherwise a red localized notice appears.
            m_ActivateText.text = activate ? null : GameEntry.Localization.GetString("12249");
            m_ActivateText.color = Color.red;

            UpdateBatteryImageSprite();
            
            m_StatusButtonText.text = formationItem.HardwareStatus
                ? $"<color=#2CBEA0>{GameEntry.Localization.GetString("60027")}</color>"
                : $"<color=#F55555>{GameEntry.Localization.GetString("60028")}</color>";
            
            UpdateFirmwareText(formationItem);
            
            UpdateStationVersionText();

            UpdateDanceNameColorText(formationItem);
            
            RefreshLocationStatus(formationItem);
            
            // 飞行中
            m_TakeOff = m_NetDevice.DroneStatus != 0x00 && m_NetDevice.DroneStatus != 0x02 && m_NetDevice.DroneStatus != 0x04;
            // Statuses 0x00, 0x02 and 0x04 count as on the ground, and any other value as flying;
            // the button then switches between its land and take-off appearance.
            RefreshTakeOffButtonRaycastTarget(m_TakeOff);
        }


        /// <summary>
        /// 关闭飞机详细信息面板
        /// </summary>
        public void Shutdown()
        {
            // Dropping the device first means UpdateModifyPlaneIdPanel writes an empty string into
            // the ID field, since m_NetDevice?.PlaneID is null.
            m_NetDevice = null;
            UpdateModifyPlaneIdPanel(false);
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// 更新飞机电池UI,图片
        /// </summary>
        private void UpdateBatteryImageSprite()
        {
            m_PowerBackground.color = Color.white;
            byte batteryVolume = m_NetDevice.BatteryVolume;
            // BatteryVolume is treated as a percentage, so 45 fills the bar to 0.45.
            m_PowerImage.fillAmount = batteryVolume / 100f;
            // Thresholds: 50 and above is green, 30–49 is yellow, below 30 is red; 45, for
            // example, shows yellow.
            m_PowerImage.color = batteryVolume >= 50 ? m_GreenPowerColor : batteryVolume >= 30 ? m_YellowPowerColor : m_RedPowerColor;
            m_PowerText.text = $"{batteryVolume}";
        }
        
        /// <summary>
        /// 固件版本，飞控信息
        /// </summary>
        private void UpdateFirmwareText(FormationItem formationItem)
        {
            //飞控版本, 飞控信息
            int systemVersion_dig1 = m_NetDevice.SystemVersion / 1000;
            int systemVersion_dig2 = (m_NetDevice.SystemVersion % 1000) / 100;
            int systemVersion_dig3 = ((m_NetDevice.SystemVersion % 1000) % 100) / 10;
            int systemVersion_dig4 = ((m_NetDevice.SystemVersion % 1000) % 100) % 10;
            string s1 = $"{systemVersion_dig1}.{systemVersion_dig2}.{systemVersion_dig3}.{systemVersion_dig4}";

            int firmwareVersion_dig1 = m_NetDevice.FirmwareVersion / 1000;
            int firmwareVersion_dig2 = (m_NetDevice.FirmwareVersion % 1000) / 100;
            int firmwareVersion_dig3 = ((m_NetDevice.FirmwareVersion % 1000) % 100) / 10;
            int firmwareVersion_dig4 = ((m_NetDevice.FirmwareVersion % 1000) % 100) % 10;
            string s2 = $"{firmwareVersion_dig1}.{firmwareVersion_dig2}.{firmwareVersion_dig3}.{firmwareVersion_dig4}";

            // Both versions are joined into one eight-part string, e.g. system 1234 and firmware
            // 5678 give "V1.2.3.4.5.6.7.8".
            string s = s1 + "." + s2;
            m_FirmwareVersionText.text = "V" + s;
            
            //固件版本不一致, 固件版本，飞控信息
            m_FirmwareVersionText.color = formationItem.SameFirmwareVersion ? Color.white : Color.red;
        }

        /// <summary>
        /// 基站版本，基站信息
        /// </summary>
        private void UpdateStationVersionText()
        {
            StationMessage.UWBSystemInfos uwbSystemInfos = GameEntry.StationModule.UWBSystemInfos;
            // In QR mode, or when no station information has arrived, the version text is cleared.
            if (m_LocationMode == LocationMode.QR || uwbSystemInfos.StationInfos == null || uwbSystemInfos.StationInfos.Length == 0)
            {
                m_StationVersionText.text = null;
                return;
            }

            byte[] uwbSoftwareVersion = uwbSystemInfos.StationInfos[0].UWBSoftwareVersion;
            m_StationVersionText.text = uwbSoftwareVersion == null || uwbSoftwareVersion.Length != 4 ? null :
                $"V{uwbSoftwareVersion[0]}.{uwbSoftwareVersion[1]}.{uwbSoftwareVersion[2]}.{uwbSoftwareVersion[3]}";
        }
        
        /// <summary>
        /// 舞步名称，舞步信息
        /// </summary>
        private void UpdateDanceNameColorText(FormationItem formationItem)
        {
            m_DanceNameText.color = formationItem.SameDanceName ? Color.white : Color.red;
        }

        /// <summary>
        /// 刷新定位状态
        /// </summary>
        private void RefreshLocationStatus(FormationItem formationItem)
        {
            // A positive span means a location switch was sent less than m_RefreshingTimeOut ago;
            // after Initialize, MinValue makes the span negative, so the panel starts out not
            // refreshing.
            TimeSpan span = m_RefreshingDateTime - DateTime.Now;
            bool locationNormal = formationItem.LocationNormal;
            bool refreshing = span.TotalSeconds > 0;
            
            // The location button appears only while location is abnormal, and it stays
            // non-interactable during the refresh window so switch commands cannot be spammed.
            m_LocationButton.gameObject.SetActive(!locationNormal);
            m_LocationButton.interactable = !refreshing;
            m_RefreshingAnimator.enabled = refreshing;

            RectTransform refreshingRT = m_RefreshingAnimator.transform as RectTransform;
            // When the animator stops, the spinner keeps whatever angle it reached, so it is
            // snapped back to identity.
            refreshingRT.rotation = refreshing ? refreshingRT.rotation : Quaternion.identity;
            
            // The status icon moves left to make room when the location button is visible, and
            // sits closer in when location is normal.
            m_LocationStatusImage.rectTransform.anchoredPosition = locationNormal ? new Vector2(-37f, 0) : new Vector2(-97.5f, 0);
            // Any mode other than UWB or QR falls back to the QR sprites.
            m_LocationStatusImage.overrideSprite = m_LocationMode switch
            {
                LocationMode.UWB => locationNormal ? m_LocationUWBGreenSprite : m_LocationUWBRedSprite,
                LocationMode.QR => locationNormal ? m_LocationQRGreenSprite : m_LocationQRRedSprite,
                _ => locationNormal ? m_LocationQRGreenSprite : m_LocationQRRedSprite
            };
        }
        
        /// <summary>
        /// 修改 ToggleButton 的 sprite
        /// </summary>
        private void UpdateLightButtonSprite(Button button, bool toggleOn)
        {
            // overrideSprite is used, so the button's assigned sprite stays as the default
            // underneath.
            if (toggleOn)
            {
                button.image.overrideSprite = m_ToggleOnSprite;
            }
            else
            {
                button.image.overrideSprite = m_ToggleOffSprite;
            }
        }
        
        /// <summary>
        /// 刷新起飞按钮的响应
        /// </summary>
        private void RefreshTakeOffButtonRaycastTarget(bool flying)
        {
            // The gray has 0.6 alpha so the disabled button looks faded and not just darkened.
            Color gray = new Color(0.7f, 0.7f, 0.7f, 0.6f);
            Color lightColor = new Color(1, 1, 1, 1);

            // A flying drone always gets a clickable land button, so landing is never blocked by
            // the check below.
            if (flying)
            {
                m_TakeOffButton.image.raycastTarget = true;
                m_TakeOffButton.image.color = lightColor;
                m_TakeOffButtonText.color = lightColor;
                m_TakeOffButton.image.overrideSprite = m_LandSprite;
                m_TakeOffButtonText.text = GameEntry.Localization.GetString("90040");
            }
            else
            {
                // When grounded, take-off is blocked by turning off the image's raycastTarget, not
                // interactable, whenever PilotInFlight(true) returns true; the button is grayed to
                // match.
                bool groveling = DroneManager.PilotInFlight(true);
                m_TakeOffButton.image.raycastTarget = !groveling;
                m_TakeOffButton.image.color = groveling ? gray : lightColor;
                m_TakeOffButtonText.color = groveling ? gray : lightColor;
                m_TakeOffButton.image.overrideSprite = m_TakeOffSprite;
                m_TakeOffButtonText.text = GameEntry.Localization.GetString("60032");
            }
        }
        
        /// <summary>
        /// 更新修改编号面板
        /// </summary>
        /// <param name="active"></param>
        private void UpdateModifyPlaneIdPanel(bool active)
        {
            // Every open or close resets the candidate ID to -1 and clears any tip, so a previous
            // entry can never be confirmed.
            m_NewPlaneId = -1;
            m_TipsTween?.Kill();
            m_TipsTween = null;
            m_TipsText.text = null;
            
            // The field is prefilled with the current ID, or empty when no device is bound.
            m_NewIdInputField.text = $"{m_NetDevice?.PlaneID}";
            m_ModifyPlaneIdPanel.gameObject.SetActive(active);
        }
    }
}
