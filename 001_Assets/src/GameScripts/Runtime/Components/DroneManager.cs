/*
 * Tracks drones found on the local network, connects to one or more of them over TCP, and turns
 * their telemetry into on-screen warnings. UDP broadcast messages fill NetDeviceDict, keyed by the
 * IP inside each broadcast, and may trigger AutoConnect, which calls TryConnect. The first
 * plane-status message from a connected device then creates a LinkedPlane in UdpPlaneDict, makes
 * it the current LinkedPlane, and pushes saved settings to it in a timed sequence. Start schedules
 * once-a-second checks for missing devices, heartbeat timeouts, outgoing app heartbeats and the
 * batch-upgrade form. Update runs the activation-reply timeout and, after a 5 second grace period,
 * the per-frame warning checks, each guarded by a latch field so its tip is raised once until the
 * condition clears. Disconnect removes a device from both dictionaries, may record an unbound SN
 * that blocks auto-connect, and clears LinkedPlane when it matches.
 */
using MAVLink;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;


namespace GameMain
{
    /// <summary>
    /// 飞机管理
    /// </summary>
    public class DroneManager : GameFrameworkComponent
    {
        /// <summary> 飞机主控链接 </summary>
        public readonly ConcurrentDictionary<string, NetDevice> NetDeviceDict = new ConcurrentDictionary<string, NetDevice>();
        /// <summary>
        /// 已连接飞机字典集合<IP地址,飞机>
        /// </summary>
        public readonly ConcurrentDictionary<string, LinkedPlane> UdpPlaneDict = new ConcurrentDictionary<string, LinkedPlane>();

        /// <summary> 激活回复消息超时时间(单位:秒) </summary>
        private readonly byte m_ActivateAckTimeout = 2;
        /// <summary>
        /// 激活状态字典集合<IP地址,激活状态>
        /// </summary>
        public readonly ConcurrentDictionary<string, ActivateInfo> ActivateDict = new ConcurrentDictionary<string, ActivateInfo>();
        /// <summary> 正在连接中... </summary>
        private bool m_Connecting;
        /// <summary> 摇杆切换 </summary>
        public bool DynamicStick = true;
        /// <summary> 获取飞机连接管理器 </summary>
        private LinkedManager m_LinkedManager;
        /// <summary>
        /// Lazily looks up the LinkedManager on this GameObject. Start also assigns it, so the
        /// getter only searches when it is read before Start or after the cached component was
        /// destroyed.
        /// </summary>
        public LinkedManager LinkedManager => m_LinkedManager ? m_LinkedManager : m_LinkedManager = gameObject.GetComponent<LinkedManager>();
        /// <summary>
        /// Shortcut to the global tip manager that every warning and connection message in this
        /// class goes through.
        /// </summary>
        private ShowMessageMgr ShowMessageMgr => GameEntry.ShowMessageMgr;
        /// <summary> 当前特殊状态提示编号 </summary>
        public uint StatusTextId { get; private set; }
        /// <summary> 当前特殊状态提示内容 </summary>
        public string StatusTextContent { get; private set; }
        /// <summary> 开发者模式 </summary>
        public bool DeveloperMode;
        public List<string> ConsoleCommands { get; set; } = new List<string>();
        /// <summary>
        /// Receives timestamped status-text entries with id 139 while DeveloperMode is on.
        /// FlightLogChanged is set alongside, so a reader can tell that new text arrived.
        /// </summary>
        public StringBuilder FlightLogStringBuilder { get; set; } = new StringBuilder();
        /// <summary> 飞行日志改变,通知报告详情界面刷新圆形转盘 </summary>
        public bool FlightLogChanged { get; set; }
        /// <summary> 开始和结束动态组网编号 </summary>
        public ushort StartId { get; private set; }
        /// <summary>
        /// Written together with StartId by GetZeroLinkedPlaneAndStartEndId, as the highest and
        /// lowest plane IDs among the linked planes.
        /// </summary>
        public ushort EndId { get; private set; }
        /// <summary> 开机后切换到微控/局域网/省电模式时,需要重新连接飞机!记录切换到微控模式时的时间! </summary>
        private DateTime m_ReconnectDateTimeWhenRunningMicroPython;
        /// <summary> UDP接收任务的取消令牌 </summary>
        private CancellationTokenSource m_TokenSource;
        /// <summary> 本机网络是否可用 </summary>
        public bool NetworkAlive { get; private set; }
        /// <summary>
        /// Seconds left before Update starts running warning checks. It is reset to 5 on each
        /// connection, when the linked plane is disconnected and while no plane is linked, and it
        /// counts down with unscaled time.
        /// </summary>
        private float m_CheckPlaneStatusTime = 5f;
        /// <summary>
        /// Set when the app regains focus on non-Windows platforms. The UDP receive loop then
        /// restarts the receiver once and clears the flag.
        /// </summary>
        private bool m_ResetBoardcast;
        #region App广播的状态类型
        /// <summary> 当前应用模式 </summary>
        public AppMode CurrentAppMode { get; private set; }
        /// <summary> 刷新当前软件模式 </summary>
        public void RefreshCurrentAppMode(AppMode appMode) => CurrentAppMode = appMode;
        /// <summary> AP模式 </summary>
        public bool APMode { get; private set; }
        #endregion

        #region 主控连接管理
        /// <summary> 主控连接的飞机管理 </summary>
        public LinkedPlane LinkedPlane { get; private set; }
        /// <summary> 主控连接的设备无效了,但飞机未断开连接SN码 </summary>
        public string DisconnectedPlaneSN { get; private set; }
        /// <summary> 忽略激活飞行器 </summary>
        public bool IgnoreActivatePilot { get; set; } = false;
        /// <summary>
        /// Maps an SN to the time AutoConnect first saw it. A device is only connected once
        /// m_AutoConnectDelayTime seconds have passed since that first sighting. The dictionary is
        /// cleared whenever a plane is linked, a connection is in progress, or the app is in
        /// Formation mode.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> m_TempSNCodeDict = new ConcurrentDictionary<string, DateTime>();
        private readonly float m_AutoConnectDelayTime = 3f; //(单位:秒)
        /// <summary>
        /// After Disconnect with reason 2, broadcast handling skips AutoConnect until this many
        /// seconds have passed.
        /// </summary>
        private readonly float m_ReconnectTimeWhenRunningMicroPython = 10f; //(单位:秒)

        /// <summary>
        /// 监听飞机激活状态的回复消息
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="activateStatus"></param>
        /// <param name="activateDateTime"></param>
        public void RefreshActivateStatus(string ip, bool activateStatus, DateTime activateDateTime)
        {
            // A reply stores AckDateTime as default, which tells Update that no activation request
            // is pending any more. From then on the 2 second timeout no longer resets this entry.
            ActivateInfo activateInfo = new ActivateInfo(activateStatus, default, activateDateTime);
            if (ActivateDict.ContainsKey(ip))
                ActivateDict[ip] = activateInfo;
            else ActivateDict.TryAdd(ip, activateInfo);
        }

        #region 激活信息结构体
        /// <summary>
        /// One entry of ActivateDict. The entry used for an unknown or timed-out IP is (true,
        /// default, DateTime.MaxValue), so a plane counts as activated unless a stored reply says
        /// otherwise.
        /// </summary>
        public struct ActivateInfo
        {
            /// <summary>
            /// 激活状态(true:已激活飞行器/false:未激活飞行器)
            /// </summary>
            public bool Activate;
            /// <summary>
            /// 激活获取飞机回复的时间(主要用来设置超时:<see cref="m_ActivateAckTimeout"/>)
            /// </summary>
            public DateTime AckDateTime;
            /// <summary>
            /// 飞机的激活时间(主要用来判断是否超过2个月未激活飞行器)
            /// </summary>
            public DateTime ActivateTime;

            public ActivateInfo(bool activate, DateTime ackDateTime, DateTime activateTime)
            {
                Activate = activate;
                AckDateTime = ackDateTime;
                ActivateTime = activateTime;
            }
        }
        #endregion
        /// <summary>
        /// 获取激活状态
        /// </summary>
        /// <param name="linkedPlane"></param>
        /// <returns></returns>
        public ActivateInfo GetActivateInfo(LinkedPlane linkedPlane)
        {
            // Fallback when the plane is null, has no IP, or has no entry: activated, nothing
            // pending, no activation time.
            ActivateInfo activateInfo = new ActivateInfo(true, default, DateTime.MaxValue);
            string ip = linkedPlane?.IPAddressString;
            if (string.IsNullOrEmpty(ip) || !ActivateDict.ContainsKey(ip))
                return activateInfo;
            return ActivateDict[ip];
        }

        /// <summary>
        /// 获取激活状态
        /// </summary>
        /// <returns></returns>
        public ActivateInfo GetActivateInfo()
        {
            // Same lookup as the overload above, but for the currently linked plane.
            string ip = LinkedPlane?.IPAddressString;
            ActivateInfo activateInfo = new ActivateInfo(true, default, DateTime.MaxValue);
            if (string.IsNullOrEmpty(ip) || !ActivateDict.ContainsKey(ip))
                return activateInfo;
            return ActivateDict[ip];
        }

        /// <summary>
        /// 获取激活状态
        /// </summary>
        /// <returns></returns>
        public bool GetActivateStatus()
        {
            // Returns only the Activate flag. It is also true when no plane is linked or the IP
            // has no entry, so callers see false only when the stored entry says so.
            string ip = LinkedPlane?.IPAddressString;
            if (string.IsNullOrEmpty(ip) || !ActivateDict.ContainsKey(ip))
                return true;
            return ActivateDict[ip].Activate;
        }
        /// <summary> 是否内存不足 </summary>
        public bool LowMemory { get; private set; }
        /// <summary>
        /// 更新飞机电量最低值
        /// </summary>
        /// <param name="autoLand">是否自动返航</param>
        /// <param name="minBattery">电量最低值</param>
        public void UpdateMinBattery(bool autoLand, int minBattery)
        {
            // Stores the auto-land choice and the threshold, and clears the latch so that
            // LowBatteryWarning can warn again against the new value.
            m_AutoLand = autoLand;
            m_LowBattery = false;
            m_MinBattery = minBattery;
        }
        /// <summary> 无人机过低电量警告/是否需要返航 </summary>
        private void LowBatteryWarning()
        {
            // Latched: once the warning has fired it stays silent until UpdateMinBattery, or the
            // loss of the linked plane in Update, resets m_LowBattery.
            if (m_LowBattery) return;
            byte batteryVolume = LinkedPlane.BatteryVolume;
            // The comparison is inclusive. With m_MinBattery at 20, a reading of 20 already
            // triggers the warning.
            m_LowBattery = batteryVolume <= m_MinBattery;
            if (m_LowBattery)
            {
                DateTime dateTime = DateTime.Now;
                ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90018"), () =>
                {
                    // The emergency tip closes itself through this predicate 2.5 seconds after it
                    // was raised.
                    return (DateTime.Now - dateTime).TotalSeconds >= 2.5d;
                }, TipItem.TipsLevel.Emergency);
            }
        }
        /// <summary> 内存检测 </summary>
        private void LowMemoryWarning()
        {
            // Storage figures come from the linked device's t231 message.
            long occupied = LinkedPlane.NetDevice.t231.occupied;
            long capacity = LinkedPlane.NetDevice.t231.capacity;
            // Example: capacity 1,000,000 with 600,000 occupied leaves 400,000 free. That is at or
            // below 512000, so lowMemory is true.
            bool lowMemory = (capacity - occupied) <= 512000;
            // LowMemory only changes on a transition, and only when capacity exceeds 512000. A
            // capacity of zero or below the threshold never flips it.
            if (LowMemory != lowMemory && capacity > 512000)
            {
                LowMemory = lowMemory;
                // The tip is raised on the false-to-true edge only. Getting back to enough free
                // space just clears LowMemory without a message.
                if (lowMemory)
                {
                    DateTime dateTime = DateTime.Now;
                    ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("50113"), () =>
                    {
                        return (DateTime.Now - dateTime).TotalSeconds >= 2.5d;
                    }, TipItem.TipsLevel.Emergency);
                }
            }
        }

        /// <summary>
        /// 飞鸽智控低电量是否满足起飞条件
        /// </summary>
        /// <param name="minBattery"></param>
        /// <returns></returns>
        public bool IsPilotLowBattery(byte minBattery)
        {
            // Developer mode and having no linked plane both report "not low", so neither blocks
            // the caller's check.
            if (DeveloperMode || LinkedPlane == null)
                return false;
            // The comparison is strict, unlike LowBatteryWarning. With minBattery at 20, a reading
            // of 20 is not low.
            return LinkedPlane.BatteryVolume < minBattery;
        }

        /// <summary> 低电量自动返航，并且点亮低电量灯
        /// <para><see cref="LowBatteryWarning"/></para>
        /// </summary>
        private void AutolandWhenLowBattery()
        {
            // Uses a fixed threshold of 10, independent of m_MinBattery. A reading of 10 counts as
            // low.
            bool lowBattery = LinkedPlane.BatteryVolume <= 10;
            // Climbing back above 10 re-arms the latch, so a later drop shows the tip again.
            if (!lowBattery)
                m_AutolandWhenLowBattery = false;
            //提示信息只提示一次
            if (m_AutolandWhenLowBattery) return;
            m_AutolandWhenLowBattery = lowBattery;//显示了低电量提示信息和灯光
            if (m_AutolandWhenLowBattery)
            {
                // The message differs depending on whether auto-land was turned on through
                // UpdateMinBattery.
                string text = m_AutoLand ? GameEntry.Localization.GetString("90104") :
                         GameEntry.Localization.GetString("90111");
                ShowMessageMgr.ShowTip(text, () =>
                {
                    // The tip stays until the plane is gone or its DroneStatus is 0 or 2.
                    return LinkedPlane != null ? LinkedPlane.DroneStatus == 0 || LinkedPlane.DroneStatus == 2 : true;
                }, TipItem.TipsLevel.ScreenCenter);
            }
        }

        /// <summary>
        /// 是否IMU传感器自检异常
        /// </summary>
        private void IMUWarning()
        {
            //IMU是0，保留
            ushort sensorsPresent = LinkedPlane.SensorsPresent;
            // Bits 0 and 1 are read from both masks. The IMU counts as good when either bit is set
            // in SensorsPresent and either bit is set in SensorsHealth. Example: present 0b10 with
            // health 0b01 passes, while health 0 fails.
            ushort sensorsHealth = LinkedPlane.SensorsHealth;
            bool sensorsPresentIMU = (sensorsPresent & 1) << 0 == 1 || ((sensorsPresent & 2) >> 1) == 1;
            bool sensorsHealthIMU = ((sensorsHealth & 1) << 0) == 1 || ((sensorsHealth & 2) >> 1) == 1;
            bool imuReal = sensorsPresentIMU && sensorsHealthIMU;
            // A good reading re-arms the latch, so a later failure is announced again.
            if (imuReal && m_IMUWarning)
            {
                m_IMUWarning = false;
            }
            if (m_IMUWarning) return;
            // The warning fires only when the latch was clear. While the latch stays set, further
            // bad frames return early above.
            m_IMUWarning = !imuReal;
            if (m_IMUWarning)
            {
                string text = GameEntry.Localization.GetString("90107");
                ShowMessageMgr.ShowTip(text, () =>
                {
                    // The predicate repeats the same bit test, so the tip disappears as soon as
                    // the IMU reports good or the plane is gone.
                    if (LinkedPlane == null) return true;
                    ushort sensorsPresent = LinkedPlane.SensorsPresent;
                    ushort sensorsHealth = LinkedPlane.SensorsHealth;
                    bool sensorsPresentIMU = (sensorsPresent & 1) == 1 || (sensorsPresent & 2) >> 1 == 1;
                    bool sensorsHealthIMU = (sensorsHealth & 1) == 1 || (sensorsHealth & 2) >> 1 == 1;
                    return sensorsPresentIMU && sensorsHealthIMU;
                }, TipItem.TipsLevel.ScreenCenter);
            }
        }

        /// <summary>
        /// 气压计是否真值异常
        /// </summary>
        private void BarometerWarning()
        {
            // Only bit 3 (mask 8) is tested. Both SensorsPresent and SensorsHealth must have it
            // set for the barometer to count as good.
            ushort sensorsPresent = LinkedPlane.SensorsPresent;
            ushort sensorsHealth = LinkedPlane.SensorsHealth;
            //气压计是8
            bool sensorsPresentReal = (sensorsPresent & 8) >> 3 == 1;
            bool sensorsHealthReal = (sensorsHealth & 8) >> 3 == 1;
            bool barometerReal = sensorsPresentReal && sensorsHealthReal;
            // Same latch pattern as IMUWarning: a good reading re-arms it, and a bad one raises
            // the tip once.
            if (barometerReal && m_BarometerWarning)
            {
                m_BarometerWarning = false;
            }
            if (m_BarometerWarning) return;
            m_BarometerWarning = !barometerReal;
            if (m_BarometerWarning)
            {
                string text = GameEntry.Localization.GetString("90108");
                ShowMessageMgr.ShowTip(text, () =>
                {
                    // Closes the tip once bit 3 is set in both masks again, or the plane is gone.
                    if (LinkedPlane == null) return true;
                    ushort sensorsPresent = LinkedPlane.SensorsPresent;
                    ushort sensorsHealth = LinkedPlane.SensorsHealth;
                    bool sensorsPresentReal = (sensorsPresent & 8) >> 3 == 1;
                    bool sensorsHealthReal = (sensorsHealth & 8) >> 3 == 1;
                    return sensorsPresentReal && sensorsHealthReal;
                }, TipItem.TipsLevel.ScreenCenter);
            }
        }

        /// <summary>
        /// 温度警告
        /// </summary>
        private void CheckPilotTemperature()
        {
            // While either flag is set, the flags just follow the temperature and no new tip is
            // raised. A new warning can only come after both have cleared, which needs a reading
            // of at least 0 and below 80.
            if (m_HighTemperature || m_LowTemperature)
            {
                m_HighTemperature = LinkedPlane.Temperature >= 80;
                m_LowTemperature = LinkedPlane.Temperature < 0;
                return;
            }

            // A reading of 80 or more counts as too hot.
            if (!m_HighTemperature && LinkedPlane.Temperature >= 80)
            {
                m_HighTemperature = true;
                string text = GameEntry.Localization.GetString("90109");
                ShowMessageMgr.ShowTip(text, () =>
                {
                    // The tip closes once the temperature is strictly between 0 and 80, or the
                    // plane is gone.
                    return LinkedPlane == null || (LinkedPlane.Temperature > 0 && LinkedPlane.Temperature < 80);
                }, TipItem.TipsLevel.ScreenCenter);

            }
            // A reading below 0 counts as too cold. Both branches can run in one call only if
            // neither flag was set on entry.
            if (!m_LowTemperature && LinkedPlane.Temperature < 0)
            {
                m_LowTemperature = true;
                string text = GameEntry.Localization.GetString("90110");
                ShowMessageMgr.ShowTip(text, () =>
                {
                    return LinkedPlane == null || (LinkedPlane.Temperature > 0 && LinkedPlane.Temperature < 80);
                }, TipItem.TipsLevel.ScreenCenter);
            }

        }

        /// <summary>
        /// 高度下降到负高度警告
        /// </summary>
        private void CheckPilotNegativeAltitude()
        {
            // There is no check in Program mode, or while the plane is locked, landed or in either
            // landing state. The latch is left untouched then, so it keeps its last value.
            if (CurrentAppMode == AppMode.Program
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Locked
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Landed
                || LinkedPlane.DroneStatus == (byte)DroneStatus.ReturingLanding
                || LinkedPlane.DroneStatus == (byte)DroneStatus.RcLanding) return;

            // Readings of -30 or more re-arm the latch, and only readings below -30 raise the tip.
            // Example: -31 warns, -30 does not.
            if (LinkedPlane.Altitude >= -30)
            {
                m_NegativeAltitude = false;
                return;
            }
            if (m_NegativeAltitude) return;
            m_NegativeAltitude = true;
            string text = GameEntry.Localization.GetString("90112");
            // This Immediately-level tip closes when any of the skip conditions at the top of this
            // method becomes true, or the altitude recovers.
            ShowMessageMgr.ShowTip(text, () =>
            {
                return (CurrentAppMode == AppMode.Program)
                || LinkedPlane == null
                || LinkedPlane.Altitude >= -30
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Locked
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Landed
                || LinkedPlane.DroneStatus == (byte)DroneStatus.ReturingLanding
                || LinkedPlane.DroneStatus == (byte)DroneStatus.RcLanding;
            }, TipItem.TipsLevel.Immediately);
        }

        /// <summary>
        /// TOF高度过低
        /// </summary>
        private void CheckPilotLimitTOFAltitude()
        {
            // Unlike the altitude check, Program mode does not skip this one.
            if (LinkedPlane.DroneStatus == (byte)DroneStatus.Locked
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Landed
                || LinkedPlane.DroneStatus == (byte)DroneStatus.ReturingLanding
                || LinkedPlane.DroneStatus == (byte)DroneStatus.RcLanding) return;

            short tofAltitude = LinkedPlane.TOFAltitude;
            // A TOF reading of 50 or more re-arms the latch. A reading of 49 or below warns once.
            if (tofAltitude >= 50)
            {
                m_LimitTOFAltitude = false;
                return;
            }
            if (m_LimitTOFAltitude) return;

            
            Debug.Log($"提示\"飞行高度过低，请谨慎操控\"时的飞机飞行状态DroneStatus={LinkedPlane.DroneStatus}，TOF高度={tofAltitude}");

            m_LimitTOFAltitude = true;
            string text = GameEntry.Localization.GetString("90113");
            ShowMessageMgr.ShowTip(text, () =>
            {
                //TOF高度恢复 或 飞机无效 或 状态为锁桨/上锁/返航/rc遥感降落 状态,都停止提示
                return LinkedPlane == null
                || LinkedPlane.TOFAltitude >= 50
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Locked
                || LinkedPlane.DroneStatus == (byte)DroneStatus.Landed
                || LinkedPlane.DroneStatus == (byte)DroneStatus.ReturingLanding
                || LinkedPlane.DroneStatus == (byte)DroneStatus.RcLanding;
            }, TipItem.TipsLevel.ScreenCenter);
        }

        /// <summary>
        /// 无效
        /// </summary>
        /// <returns></returns>
        private bool UnvalidProcedureOrScene()
        {
            // Returns true when connection prompts should not run. That is the case when the
            // framework components are missing, no procedure is running, the current procedure is
            // one of the listed start-up, update or scene-change procedures, or a scene is still
            // loading.
            if (GameEntry.Scene == null || GameEntry.Procedure == null)
                return true;

            //无效流程段
            var pro = GameEntry.Procedure.CurrentProcedure;
            if (pro == null
                || pro is ProcedureChangeScene
                || pro is ProcedureCheckResources
                || pro is ProcedureCheckVersion
                || pro is ProcedureInitResources
                || pro is ProcedureLaunch
                || pro is ProcedureLogin
                || pro is ProcedurePreload
                || pro is ProcedureSplash
                || pro is ProcedureUpdateResources
                || pro is ProcedureUpdateVersion
                || pro is ProcedureVerifyResources)
            {
                return true;
            }

            //无效场景
            var scenes = GameEntry.Scene.GetLoadingSceneAssetNames();
            // Any scene still loading makes the state invalid, even if the procedure itself is
            // valid.
            if (scenes != null && scenes.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set once the device-found check has run for the current set of devices. It is cleared
        /// when all devices vanish, or when AutoConnect bails out because a plane is linked, a
        /// connection is in progress, or the mode is Formation.
        /// </summary>
        private bool m_ShowDeviceFormTips = false;
        /// <summary> 检查网络设备是否存在 </summary>
        private void CheckNetDeviceExist()
        {
            // Runs once a second from Start, and does nothing while a plane is linked.
            if (LinkedPlane != null || GameEntry.Scene == null || GameEntry.Procedure == null)
                return;
            if (UnvalidProcedureOrScene())
                return;

            //检测设备
            if (NetDeviceDict.Count <= 0)
            {
                m_ShowDeviceFormTips = false;
                // Counts consecutive seconds with no device. The third call shows the tip, then
                // 255 parks the counter so the tip is not repeated until a device appears and
                // resets it to 0. Trace: 0→1→2→3, show the tip, then 255.
                if (m_ShowWiFiTipTimeout < 3)
                    m_ShowWiFiTipTimeout++;
                if (m_ShowWiFiTipTimeout == 3)
                {
                    m_ShowWiFiTipTimeout = 255;
                    string tip = GameEntry.Localization.GetString("90019");
                    ShowMessageMgr.ShowBlackTip(tip, 2.5f);
                }
            }
            else
            {
                m_ShowWiFiTipTimeout = 0;
                if (!m_ShowDeviceFormTips)
                {
                    // The device-found tip is skipped when every listed device is one the user
                    // unbound (see CompareToUnbindSNCode).
                    if (!CompareToUnbindSNCode())
                    {
                        string tip = GameEntry.Localization.GetString("90020");
                        ShowMessageMgr.ShowBlackTip(tip, 2.5f);
                    }
                    // The flag is set even when the tip was skipped, so the check runs once per
                    // appearance of devices.
                    m_ShowDeviceFormTips = true;
                }
            }
        }
        /// <summary>
        /// Counter for CheckNetDeviceExist. It is a byte, so 255 works as a parked value that the
        /// check never reaches again by counting.
        /// </summary>
        private byte m_ShowWiFiTipTimeout = 0;
        /// <summary>
        /// 上次解绑的SN码(在未主动重连之前不会自动连接,否则会再次解绑成功;超过20分钟会尝试连接对应IP)
        /// </summary>
        public List<string> UnbindSNCode { get; private set; } = new List<string>();

        /// <summary>
        /// Returns true when nothing is unbound, or when at least one known device's SN is not in
        /// UnbindSNCode. Returns false when every non-null device was unbound, and also when every
        /// entry is null.
        /// </summary>
        private bool CompareToUnbindSNCode()
        {
            if(UnbindSNCode.Count==0) return true;
            foreach (var item in NetDeviceDict)
            {
                NetDevice netDevice = item.Value;
                if (netDevice == null) continue;
                if (!UnbindSNCode.Contains(netDevice.SN)) return true;
            }
            return false;
        }

        /// <summary>
        /// Called for each broadcast that passes the reconnect wait. It bails out and clears the
        /// first-seen times when a plane is already linked, a connection is in progress, or the app
        /// is in Formation mode.
        /// </summary>
        private void AutoConnect(NetDevice netDevice)
        {
            if (LinkedPlane != null || m_Connecting || CurrentAppMode == AppMode.Formation)
            {
                m_ShowDeviceFormTips = false;
                m_TempSNCodeDict.Clear();
                return;
            }
            if (netDevice == null || string.IsNullOrEmpty(netDevice.SN))
                return;
            // Only devices whose BindClient is 0xff and whose ConncetState is 0 are candidates.
            if (netDevice.BindClient != 0xff) return;
            if (netDevice.ConncetState != 0) return;
            if (UnvalidProcedureOrScene()) return;
            //部分设备自动连接成功但无人机与手机通讯不了
            if (UnbindSNCode.Count > 0 && UnbindSNCode.Contains(netDevice.SN)) return;
            //3秒函数调用 
            if (m_TempSNCodeDict.TryGetValue(netDevice.SN, out DateTime old))
            {
                // Example: the first broadcast at t=0 records the time and returns. Broadcasts at
                // t=1 and t=2 return. The first one at t≥3 goes on to TryConnect.
                if ((DateTime.Now - old).TotalSeconds < m_AutoConnectDelayTime)
                    return;
            }
            else
            {
                // The first sighting never connects; it only starts the wait.
                m_TempSNCodeDict.TryAdd(netDevice.SN, DateTime.Now);
                return;
            }
            // The entry is not removed here. Once the connection succeeds and LinkedPlane is set,
            // the next call clears the whole dictionary.
            TryConnect(netDevice);
        }

        /// <summary> 检查网络设备是否掉线 </summary>
        private void CheckNetDeviceOffline()
        {
            // Called once a second. At most one device is handled per call: the first one found
            // offline is disconnected with reason 1 and reported, and any others wait for later
            // ticks.
            NetDevice offlineDevice = null;
            foreach (var item in NetDeviceDict)
            {
                NetDevice netDevice = item.Value;
                if (netDevice == null) continue;
                // checkMode is 0 during a batch upgrade, 1 in Battle mode and 2 otherwise. It is
                // passed to NetDevice.CheckTcpIsOffline.
                byte checkMode = m_BatchUpgrading ? (byte)0 : CurrentAppMode == AppMode.Battle ? (byte)1 : (byte)2;
                // Three cases are checked in order: a linked device whose TCP heartbeat timed out,
                // any device holding a tcpClient whose TCP heartbeat timed out, and a device not
                // yet connecting (ConncetState 0) whose UDP broadcasts timed out.
                if (UdpPlaneDict.ContainsKey(netDevice.IPAddressString) && netDevice.CheckTcpIsOffline(checkMode))
                {
                    offlineDevice = netDevice;
                    Debug.Log($"UdpPlaneDict内的设备接收TCP心跳超时,SN:{offlineDevice.SN},IP:{offlineDevice.IPAddressString}!");
                    break;
                }
                if (netDevice.tcpClient != null && netDevice.CheckTcpIsOffline(checkMode))
                {
                    offlineDevice = netDevice;
                    Debug.Log($"Tcp未断开连接,接收TCP心跳超时,SN:{offlineDevice.SN},IP:{offlineDevice.IPAddressString}!");
                    break;
                }
                if (netDevice.ConncetState == 0 && netDevice.CheckUdpIsOffline())
                {
                    offlineDevice = netDevice;
                    Debug.Log($"Tcp尚未开始连接,接收UDP心跳超时,SN:{offlineDevice.SN},IP:{offlineDevice.IPAddressString}!");
                    break;
                }
            }
            if (offlineDevice == null) return;
            // Disconnect removes the device from NetDeviceDict, so it must broadcast again to
            // reappear. The offline event is fired after Disconnect, which itself fires a
            // disconnected event only for linked planes.
            Disconnect(offlineDevice, 1);
            SendPlaneOfflineEvent(offlineDevice);
        }

        /// <summary> 每秒给设备发送心跳 </summary>
        private void RepeatingSendAppHeartBeat()
        {
            // One heartbeat carrying the current AppMode as a byte is built per tick and sent over
            // UDP to every linked plane. Entries without a device are logged and skipped.
            MAVLink.mavlink_app_heartbeat_t pack_app_heartbeat = new MAVLink.mavlink_app_heartbeat_t((byte)CurrentAppMode);
            foreach (var item in UdpPlaneDict)
            {
                LinkedPlane linkeDevice = item.Value;
                if (linkeDevice == null || linkeDevice.NetDevice == null)
                {
                    Debug.LogError($"IP地址是{item.Key}的设备为空值,不能发送心跳数据!");
                }
                else
                {
                    linkeDevice.UDP_SendML(pack_app_heartbeat, 8085, false);
                }
            }
        }
        /// <summary> 飞机批量升级界面是否存在(应为PackageMode==PackageMode.BatchUpgradeFirmware) </summary>
        private bool m_BatchUpgrading;
        /// <summary>
        /// Polled once a second starting 5 seconds after Start, so m_BatchUpgrading is false before
        /// then. It is true only while an UpgradeForm is open in BatchUpgradeFirmware mode. While
        /// true, it suppresses connection tips and selects checkMode 0.
        /// </summary>
        private void RepeatingCheckUpgradeForm()
        {
            // The form is taken as absent when the UI or DataTable component is not available yet.
            UGuiForm uGuiForm =
                GameEntry.UI == null || GameEntry.DataTable == null ? null
                : GameEntry.UI.GetUIForm(UIFormId.UpgradeForm, "Default");
            m_BatchUpgrading = uGuiForm != null && uGuiForm is UpgradeForm upgradeForm && upgradeForm.PackageMode == PackageMode.BatchUpgradeFirmware;
        }

        /// <summary> 给设备加一把组播的锁 </summary>
        public static void CreateMulticastLock()
        {
        }

        /// <summary> 获取组播数据 </summary>
        public static void OnAcquireData()
        {
        }

        /// <summary> 释放组播IP锁 </summary>
        public static void OnReleaseData()
        {
        }

        #endregion

        /// <summary>
        /// 飞鸽智控低高度是否满足起飞条件
        /// </summary>
        /// <param name="minHeight"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        public bool IsPilotAbnormalTOFAltitude(short minHeight, short maxHeight)
        {
            // Like IsPilotLowBattery, developer mode or having no linked plane never report
            // abnormal. Otherwise the bounds are inclusive-valid: with 10..200, readings of 10 and
            // 200 are fine, while 9 and 201 are not.
            if (DeveloperMode || LinkedPlane == null)
                return false;
            short tofAltitude = LinkedPlane.TOFAltitude;
            return tofAltitude < minHeight || tofAltitude > maxHeight;
        }

        #region MonoBehaviour  
        /// <summary>
        /// Teardown order: cancel the receive loop's token, stop the TCP receivers, forget the
        /// linked planes, then stop the UDP receivers.
        /// </summary>
        private void OnDestroy()
        {
            m_TokenSource.Cancel();
            m_TokenSource = null;
            //清理TCP数据
            CommunicationMgr.TCP.StopAllReceive();
            UdpPlaneDict.Clear();
            //清理UDP数据
            CommunicationMgr.UDP.StopAllPermanent();
            //释放组播IP锁
            OnReleaseData();
        }
        /// <summary> 是否活动暂停  </summary>
        private void OnApplicationFocus(bool focus)
        {
            // Windows平台不处理焦点变化
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                return;
            // 活动继续
            if (focus)
            { if (!m_ResetBoardcast) m_ResetBoardcast = true; }
        }
        /// <summary>
        /// Start order: cache LinkedManager, create the cancellation token before the receive loop
        /// reads it, launch the UDP loop on the thread pool, schedule the timers, then register the
        /// MAVLink listeners.
        /// </summary>
        private void Start()
        {
            m_LinkedManager = gameObject.GetComponent<LinkedManager>();
            //给设备加一把组播的锁
            CreateMulticastLock();
            OnAcquireData();
            m_TokenSource = new CancellationTokenSource();
            // The task is not awaited. It runs until OnDestroy cancels the token.
            _ = Task.Run(UdpStartReceveMavlinkMsg, m_TokenSource.Token);

            // The device, offline and heartbeat checks begin immediately; the upgrade-form check
            // begins after 5 seconds. Each then repeats every second.
            InvokeRepeating(nameof(CheckNetDeviceExist), 0f, 1f);
            InvokeRepeating(nameof(CheckNetDeviceOffline), 0f, 1f);
            InvokeRepeating(nameof(RepeatingSendAppHeartBeat), 0f, 1f);
            InvokeRepeating(nameof(RepeatingCheckUpgradeForm), 5f, 1f);

            //监听飞机wifi状态信息
            CommunicationMgr.MavLink.AddMLMsgListener<MAVLink.mavlink_report_stats_t>(Listen_Report_Stats);
            //监听飞机连接状态消息
            CommunicationMgr.MavLink.AddMLMsgListener<MAVLink.mavlink_plane_status_t>(Listen_Plane_Status);
            //监听飞机实时状态消息
            CommunicationMgr.MavLink.AddMLMsgListener<mavlink_report_flight_data_t>(Listen_Report_Flight_Data);
            //监听飞机wifi广播信息消息
            CommunicationMgr.MavLink.AddMLMsgListener<mavlink_broadcast_plane_status_t>(Listen_Broadcast_Plane_Status);
            //监听飞机的灯光特殊状态提示消息
            CommunicationMgr.MavLink.AddMLMsgListener<mavlink_statustext_t>(Listen_StatusText, true);
            //监听飞机的回执信息
            CommunicationMgr.MavLink.AddMLMsgListener<mavlink_plane_ack_extend_t>(Listen_Plane_Ack_Extend);
        }

        private void Update()
        {
            // Http's IgnoreUpgradeFirmware is cleared whenever no plane is linked, and kept as it
            // is otherwise.
            if(GameEntry.Http)
            {
                bool ignore = GameEntry.Http.IgnoreUpgradeFirmware;
                GameEntry.Http.IgnoreUpgradeFirmware = LinkedPlane == null ? false : ignore;
            }
            // Keys and values are snapshotted, so entries can be overwritten while walking them.
            var stringArray = ActivateDict.Keys.ToArray();
            var activateInfos = ActivateDict.Values.ToArray();
            for (int i = 0; i < ActivateDict.Count; i++)
            {
                //激活字典集合移除已断开连接的IP地址
                if (!UdpPlaneDict.ContainsKey(stringArray[i]))
                {
                    // Entries for IPs that are no longer linked are reset to the default activated
                    // entry rather than removed.
                    ActivateInfo activateInfo = new ActivateInfo(true, default, DateTime.MaxValue);
                    ActivateDict[stringArray[i]] = activateInfo;
                    continue;
                }
                //激活字典集合判断是否超过激活回复消息的超时时间
                var value = activateInfos[i];
                // A default AckDateTime means no request is waiting, so the entry is left as it
                // is.
                if (value.AckDateTime == default)
                    continue;
                var timeSpan = DateTime.Now - value.AckDateTime;
                //激活字典集合判断是否超过激活回复消息的超时时间重置激活回复时间和激活时间
                if (timeSpan.TotalSeconds >= m_ActivateAckTimeout)
                {
                    // Example: a request sent by GetActivateDateTime at t=0 with no reply by t=2 s
                    // is treated as activated and no longer pending.
                    value.Activate = true;
                    value.AckDateTime = default;
                    value.ActivateTime = DateTime.MaxValue;
                }
                // The value is written back on every path that reaches here, replacing the
                // dictionary entry with the checked copy.
                ActivateDict[stringArray[i]] = value;
            }

            // With no plane linked, state is reset so the next connection starts fresh. AP mode is
            // assumed, the ignore-activation flag is turned off, the 5 second grace period is
            // restored, the status text is cleared, and every warning latch is cleared so each tip
            // can appear again.
            if (LinkedPlane == null)
            {
                //重置AP模式值
                APMode = true;
                IgnoreActivatePilot = false;
                m_CheckPlaneStatusTime = 5f;
                StatusTextId = 0;
                StatusTextContent = null;
                //重置飞机低电量提示标记
                LowMemory = m_LowBattery = m_AutolandWhenLowBattery = m_IMUWarning = m_BarometerWarning = m_HighTemperature = m_LowTemperature = m_NegativeAltitude = m_LimitTOFAltitude = false;
                // Returning here keeps the per-frame checks below from reading a null LinkedPlane.
                // When a plane is linked, they first wait out m_CheckPlaneStatusTime, are skipped
                // in Formation mode, and then run in a fixed order each frame.
                return;
            }
            //防止飞机连接成功界面未响应完,导致底部提示冲突!
            if (m_CheckPlaneStatusTime > 0f) { m_CheckPlaneStatusTime -= Time.unscaledDeltaTime; return; }
            //动态组网编辑下线检测(飞机已自动降落)
            if (CurrentAppMode == AppMode.Formation)
                return;
            //检查低电量警告
            LowBatteryWarning();
            //内存不足警告
            LowMemoryWarning();
            //检查低电量自动返航
            AutolandWhenLowBattery();
            //IMU异常警告
            IMUWarning();
            //气压计警告
            BarometerWarning();
            //检查过低温度
            CheckPilotTemperature();
            //检查过低高度
            CheckPilotNegativeAltitude();
            //检查过低TOF高度
            CheckPilotLimitTOFAltitude();
            
        }
        #endregion

        #region 网络消息
        /// <summary> 启动UDP接收,本机IP地址变化时重新启动 </summary>
        private async void UdpStartReceveMavlinkMsg()
        {
            // The receiver is bound on all interfaces at start. previousIPAddress remembers the
            // local address for change detection.
            IPAddress previousIPAddress = CommunicationMgr.NetCommunication.GetLocalIPAddress();
            CommunicationMgr.UDP.UDPStartReceveMavlinkMsg("0.0.0.0", 8668);
            // Polls once a second until OnDestroy cancels or clears the token.
            while (m_TokenSource != null && !m_TokenSource.IsCancellationRequested)
            {
                IPAddress localIPAddress = CommunicationMgr.NetCommunication.GetLocalIPAddress();
                // NetworkAlive is false when there is no address, or when the address is the IPv4
                // or IPv6 wildcard, broadcast, loopback or none address.
                NetworkAlive = localIPAddress != null
                    && !localIPAddress.Equals(IPAddress.Any)
                    && !localIPAddress.Equals(IPAddress.Broadcast)
                    && !localIPAddress.Equals(IPAddress.Loopback)
                    && !localIPAddress.Equals(IPAddress.None)
                    && !localIPAddress.Equals(IPAddress.IPv6Any)
                    && !localIPAddress.Equals(IPAddress.IPv6Loopback)
                    && !localIPAddress.Equals(IPAddress.IPv6None);
                // The receiver is restarted when the local address changed, is missing now, was
                // missing last time, or focus came back. When the address is missing the receivers
                // are stopped and not restarted. previousIPAddress then becomes null, so the first
                // poll that sees an address again restarts them.
                if (previousIPAddress == null || localIPAddress == null || !previousIPAddress.Equals(localIPAddress) || m_ResetBoardcast)
                {
                    CommunicationMgr.UDP.StopAllPermanent();
                    if (localIPAddress != null)
                        CommunicationMgr.UDP.UDPStartReceveMavlinkMsg("0.0.0.0", 8668);
                    m_ResetBoardcast = false;
                }
                previousIPAddress = localIPAddress;
                await Task.Delay(1000);
            }
        }

        /// <summary> 监听飞机wifi状态信息 </summary>
        private void Listen_Report_Stats(MAVLink.mavlink_report_stats_t t, EndPoint iPEnd)
        {
            // Stats from IPs not in NetDeviceDict are logged and dropped. These are devices never
            // seen via broadcast or already disconnected.
            string ip = (iPEnd as IPEndPoint).Address.ToString();
            if (!NetDeviceDict.TryGetValue(ip, out NetDevice netDevice))
            {
                Debug.LogError($"接收到未知IPmavlink :ip = {ip}, id = {t.drone_id}");
                return;
            }
            netDevice.Update(t);
        }

        /// <summary> 监听飞机连接状态消息 </summary>
        private void Listen_Plane_Status(MAVLink.mavlink_plane_status_t t, EndPoint iPEnd)
        {
            // Plane status completes a connection. The first one from a known device whose IP is
            // not yet in UdpPlaneDict creates the LinkedPlane; later ones only update the device.
            string ip = (iPEnd as IPEndPoint).Address.ToString();
            if (!NetDeviceDict.TryGetValue(ip, out NetDevice netDevice))
            {
                Debug.LogError($"接收到未知IPmavlink :ip = {ip}, id = {t.plane_id}");
                return;
            }
            netDevice.Update(t);
            if (UdpPlaneDict.ContainsKey(ip))
                return;
            // Clears the flag that TryConnect set, allowing AutoConnect to run again.
            m_Connecting = false;
            LinkedPlane linkedPlane = new LinkedPlane(netDevice);
            UdpPlaneDict.TryAdd(ip, linkedPlane);
            if (!m_BatchUpgrading)
            {
                // In Formation mode the plane is named by its ID in the tip, otherwise by its SN.
                string name = CurrentAppMode == AppMode.Formation ? $"{linkedPlane.PlaneID}" : linkedPlane.SN;
                string tip = string.Format(GameEntry.Localization.GetString("90021"), name);
                ShowMessageMgr.ShowBlackTip(tip, 2.5f);
            }
            // Order: make it the linked plane (disconnecting a previous one outside Formation),
            // push the settings, then announce the connection.
            OnConnectDevice(linkedPlane);
            SyncSettingDataToLinkedPlane(linkedPlane, linkedPlane.PlaneID);
            SendPlaneConnectedEvent(netDevice);
        }

        /// <summary> 监听飞机实时状态消息 </summary>
        private void Listen_Report_Flight_Data(MAVLink.mavlink_report_flight_data_t t, EndPoint iPEnd)
        {
            // Flight data is only accepted from linked planes. Other IPs are ignored without
            // logging.
            string ip = (iPEnd as IPEndPoint).Address.ToString();
            if (!UdpPlaneDict.TryGetValue(ip, out LinkedPlane linkedPlane))
                return;
            if (linkedPlane != null && linkedPlane.NetDevice != null)
                linkedPlane.NetDevice.Update(t);
        }

        /// <summary> 监听飞机wifi广播信息消息 </summary>
        private void Listen_Broadcast_Plane_Status(MAVLink.mavlink_broadcast_plane_status_t t, EndPoint endPoint)
        {
            if (GameEntry.Event == null)
                return;
            // The SN and IP arrive as fixed-size byte arrays padded with NUL. The padding is
            // stripped, and empty results are rejected.
            string sn = Encoding.UTF8.GetString(t.sn)?.Replace("\0", string.Empty);
            if (string.IsNullOrEmpty(sn))
            {
                Debug.LogError($"飞机广播的SN码 {sn} 无效! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            string ip = Encoding.UTF8.GetString(t.ip)?.Replace("\0", string.Empty);
            if (string.IsNullOrEmpty(ip))
            {
                Debug.LogError($"飞机广播的Ip地址 {ip} 无效! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            // The new NetDevice is built with the sender's address from the UDP endpoint, while
            // the dictionary key is the IP string inside the message.
            IPAddress address = (endPoint as IPEndPoint)?.Address;
            if (address == null)
            {
                Debug.LogError($"飞机广播的EndPoint转换IPAddress失败! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            NetDevice netDevice = null;
            // Devices are matched by SN, not by IP, so a known plane that changes address is still
            // found.
            foreach (NetDevice item in NetDeviceDict.Values)
            {
                if (item != null && item.SN == sn)
                {
                    netDevice = item;
                    break;
                }
            }
            if (netDevice == null)
            {
                // An unknown SN reporting an IP already in the dictionary means a different device
                // now holds that address. A linked one is disconnected and an unlinked one is
                // dropped. Either way this broadcast is not registered; the next broadcast from
                // the new device adds it.
                if (NetDeviceDict.ContainsKey(ip))
                {
                    if (UdpPlaneDict.TryGetValue(ip, out LinkedPlane linkedPlane))
                    {
                        Debug.Log($"为空且NetDeviceDict内不存在键{ip}，断开连接!");
                        Disconnect(linkedPlane.NetDevice, 1);
                        return;
                    }
                    NetDeviceDict.TryRemove(ip, out _);
                    return;
                }
                // A new device is registered under the broadcast IP and announced with an online
                // event before auto-connect is considered.
                netDevice = new NetDevice(address, t);
                NetDeviceDict.TryAdd(ip, netDevice);
                SendPlaneOnlineEvent(netDevice);
            }
            else
            {
                // A non-zero code from Update is forwarded in an OnNetDeviceEventArgs; zero fires
                // nothing.
                byte code = netDevice.Update(t);
                if (code > 0)
                    SendNetDeviceEvent(code, netDevice);
            }
            // AP mode reflects the latest broadcast from any device. Only wifi_mode 2 turns it
            // off.
            APMode = t.wifi_mode != 2;
            //切换到微控模式后等待一段时间再自动重连
            if (m_ReconnectDateTimeWhenRunningMicroPython != default
                && (DateTime.Now - m_ReconnectDateTimeWhenRunningMicroPython).TotalSeconds < m_ReconnectTimeWhenRunningMicroPython)
                return;
            // Example: Disconnect with reason 2 at t=0 blocks auto-connect for broadcasts until
            // t=10 s. The first broadcast after that clears the timestamp, so later broadcasts are
            // not checked against it.
            m_ReconnectDateTimeWhenRunningMicroPython = default;
            AutoConnect(netDevice);
        }

        /// <summary> 监听飞机的灯光特殊状态提示消息 </summary>
        private void Listen_StatusText(MAVLink.mavlink_statustext_t t, EndPoint endPoint)
        {
            // The id and text are stored before the switch, so tip predicates and
            // ResetStatusTextContentAndId see the latest values. Ids other than 135 to 139 are
            // stored but show nothing.
            StatusTextId = t.id;
            StatusTextContent = t.text == null || t.text.Length == 0 ? null : Encoding.UTF8.GetString(t.text).Replace("\0", string.Empty);
            string text;
            switch (StatusTextId)
            {
                case 135:
                    {
                        text = GameEntry.Localization.GetString("90103");
                        // This tip has no time limit. It stays until the plane is gone, locked or
                        // landed, or a later status text with id 137 arrives.
                        ShowMessageMgr.ShowTip(text, () =>
                        {
                            return LinkedPlane == null
                            || LinkedPlane.DroneStatus == (byte)DroneStatus.Locked
                            || LinkedPlane.DroneStatus == (byte)DroneStatus.Landed
                            || StatusTextId == 137;
                        }, TipItem.TipsLevel.ScreenCenter);
                        break;
                    }
                case 136:
                    {
                        text = GameEntry.Localization.GetString("90101");
                        DateTime dateTime = DateTime.Now;
                        // Ids 136, 137 and 138 each show a 3 second tip at Immediately level.
                        ShowMessageMgr.ShowTip(text, () =>
                        {
                            return (DateTime.Now - dateTime).TotalSeconds >= 3d;
                        }, TipItem.TipsLevel.Immediately);
                        break;
                    }
                case 137:
                    {
                        text = GameEntry.Localization.GetString("90102");
                        DateTime dateTime = DateTime.Now;
                        ShowMessageMgr.ShowTip(text, () =>
                        {
                            return (DateTime.Now - dateTime).TotalSeconds >= 3d;
                        }, TipItem.TipsLevel.Immediately);
                        break;
                    }
                case 138:
                    {
                        text = GameEntry.Localization.GetString("90105");
                        DateTime dateTime = DateTime.Now;
                        ShowMessageMgr.ShowTip(text, () =>
                        {
                            return (DateTime.Now - dateTime).TotalSeconds >= 3d;
                        }, TipItem.TipsLevel.Immediately);
                        break;
                    }
                case 139:
                    {
                        //飞行日志
                        if (DeveloperMode && !string.IsNullOrEmpty(StatusTextContent))
                        {
                            // Id 139 carries flight-log text, kept only in developer mode and only
                            // when non-empty. Each entry is appended as "[time] text" with no
                            // separator added between entries.
                            FlightLogChanged = true;
                            string log = $"[{DateTime.Now:HH:mm:ss:fff}] {StatusTextContent}";
                            FlightLogStringBuilder.Append(log);
                        }
                        break;
                    }
            }
        }

        /// <summary> 监听飞机的回执信息(激活状态) </summary>
        private void Listen_Plane_Ack_Extend(MAVLink.mavlink_plane_ack_extend_t t, EndPoint endPoint)
        {
            // Only acknowledgements with cmd 28 are handled here; all others are ignored.
            if (t.cmd != 28)
                return;
            // Type 0 counts as activated whatever the result. Type 1 counts as activated only with
            // result 1. Anything else counts as not activated.
            bool activate = t.type == 0 || (t.type == 1 && t.result == 1);
            string extend = t.extend == null ? null : Encoding.UTF8.GetString(t.extend);
            // A missing or unparsable extend leaves parsedDateTime at default, which maps to
            // DateTime.MaxValue below.
            DateTime.TryParse(extend, out DateTime parsedDateTime);
            // Example: type 1 with result 1 and a parsable date yields that date. Type 1 with
            // result 0 yields false and MaxValue.
            DateTime activateTime = t.type == 1 && t.result == 1 && parsedDateTime != default ? parsedDateTime : DateTime.MaxValue;
            string ip = (endPoint as IPEndPoint).Address.ToString();
            RefreshActivateStatus(ip, activate, activateTime);
            Debug.Log($"监听飞机激活状态的回复消息:Ip={ip},id={t.plane_id},type={t.type},result={t.result},extent={extend}");
        }
        #endregion

        #region 连接管理
        private void OnConnectDevice(LinkedPlane plane)
        {
            // Outside Formation mode only one plane is linked at a time, so an existing one is
            // disconnected first. In Formation mode LinkedPlane simply moves to the newest plane,
            // while the others stay in UdpPlaneDict.
            if (LinkedPlane != null && CurrentAppMode != AppMode.Formation)
            {
                Debug.Log($"连接飞机前，需要断开已连接的飞机SN:{LinkedPlane.SN},Ip:{LinkedPlane.IPAddressString}!");
                Disconnect(LinkedPlane.NetDevice, 1);
            }
            LinkedPlane = plane;
            DisconnectedPlaneSN = null;
            // Restarts the grace period, so warnings wait 5 seconds after each connection.
            m_CheckPlaneStatusTime = 5f;
        }

        /// <summary> 当前特殊状态在指定列表内时重置 </summary>
        public void ResetStatusTextContentAndId(uint[] status)
        {
            // Example: with StatusTextId 137, passing {135, 137} clears it, while passing {135}
            // leaves it.
            if (Array.FindIndex(status, value => value == StatusTextId) < 0)
                return;
            StatusTextId = 0;
            StatusTextContent = null;
        }

        private void SendNetDeviceEvent(byte code, NetDevice netDevice)
        {
            // Each Send helper below wraps its device in the matching event-args type and fires it
            // through GameEntry.Event, with this component as the sender.
            OnNetDeviceEventArgs eventArgs = OnNetDeviceEventArgs.Create(code, netDevice);
            GameEntry.Event.Fire(this, eventArgs);
        }

        private void SendPlaneOnlineEvent(NetDevice netDevice)
        {
            OnDroneOnlineEventArgs eventArgs = OnDroneOnlineEventArgs.Create(netDevice);
            GameEntry.Event.Fire(this, eventArgs);
        }

        private void SendPlaneOfflineEvent(NetDevice netDevice)
        {
            OnDroneOfflineEventArgs eventArgs = OnDroneOfflineEventArgs.Create(netDevice);
            GameEntry.Event.Fire(this, eventArgs);
        }

        private void SendPlaneConnectedEvent(NetDevice netDevice)
        {
            ConnectedDeviceEventArgs eventArgs = ConnectedDeviceEventArgs.Create(netDevice);
            GameEntry.Event.Fire(this, eventArgs);
        }

        private void SendPlaneDisConnectedEvent(NetDevice netDevice)
        {
            DisConnectedDeviceEventArgs eventArgs = DisConnectedDeviceEventArgs.Create(netDevice);
            GameEntry.Event.Fire(this, eventArgs);
        }

        /// <summary> 连接成功后同步设置界面内的信息到飞机 </summary>
        private async void SyncSettingDataToLinkedPlane(LinkedPlane linkedPlane, ushort linkedPlaneId)
        {
            // Requires a TCP client on the device; without one nothing is sent.
            NetDevice netDevice = linkedPlane.NetDevice;
            if (netDevice == null || netDevice.tcpClient == null)
            {
                Debug.LogError($"检测到设备TcpClient为空值，无法继续同步设置界面内的信息! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            // Each command is followed by a 100 ms pause, so they reach the plane one after
            // another.
            byte delayTime = 100;
            //同步时间
            uint token = CommunicationMgr.MavLink.systemToken++;
            // Local time is sent as text in the yyyy.MM.dd HH:mm:ss format inside an ack-extend
            // message with command 25. The token is taken from the shared systemToken counter,
            // which is then advanced.
            string dateTimeText = $"{DateTime.Now:yyyy.MM.dd HH:mm:ss}";
            byte[] dateTimeBytes = Encoding.UTF8.GetBytes(dateTimeText);
            MAVLink.mavlink_plane_ack_extend_t syncTime = new MAVLink.mavlink_plane_ack_extend_t(token, linkedPlaneId, 25, 0, 0, dateTimeBytes);
            linkedPlane?.TCP_SendML(syncTime, true);
            await Task.Delay(delayTime);
            //视频分辨率
            bool videoResolution = GameEntry.Setting.GetBool("VideoResolution", true);
            // Program mode forces resolution value 2. Otherwise the VideoResolution setting maps
            // true to 0 and false to 1.
            byte resolution = CurrentAppMode == AppMode.Program ? (byte)2 : videoResolution ? (byte)0 : (byte)1;
            MAVLink.mavlink_plane_command_t resolutionCmd = CommunicationMgr.MavLink.Plane_Cmd_SelectVideoResolution(resolution, linkedPlaneId);
            linkedPlane?.TCP_SendML(resolutionCmd, true);
            await Task.Delay(delayTime);
            //抗屏闪
            byte splashFrequency = GameEntry.Setting.GetBool("SplashFrequency", true) ? (byte)0 : (byte)1;
            MAVLink.mavlink_plane_command_t flickerCmd = CommunicationMgr.MavLink.Plane_Cmd_ResistScreenFlicker(splashFrequency, linkedPlaneId);
            linkedPlane?.TCP_SendML(flickerCmd, true);
            await Task.Delay(delayTime);
            //激光
            MAVLink.mavlink_plane_command_t laserCmd = GameEntry.Setting.GetBool("DroneLaser", false)
                ? CommunicationMgr.MavLink.Plane_Cmd_OpenReserveLaser(linkedPlaneId)
                : CommunicationMgr.MavLink.Plane_Cmd_CloseReserveLaser(linkedPlaneId);
            linkedPlane?.TCP_SendML(laserCmd, true);
            await Task.Delay(delayTime);
            //WiFi广播
            MAVLink.mavlink_plane_command_t broadcastCmd = CommunicationMgr.MavLink.Plane_Cmd_WiFiBroadcast(GameEntry.Setting.GetBool("WiFiBroadcastOn", true), linkedPlaneId);
            linkedPlane?.TCP_SendML(broadcastCmd, true);
            await Task.Delay(delayTime);
            //经纬度
            double longitude = GameEntry.ExternalData.Longitude;
            double latitude = GameEntry.ExternalData.Latitude;
            // The position sent comes from the app's external data, not from the plane.
            MAVLink.mavlink_longitude_latitude_t location = CommunicationMgr.MavLink.SetLongitudeAndLatitude(longitude, latitude);
            linkedPlane?.TCP_SendML(location, true);
            await Task.Delay(delayTime);
            //激活状态
            await GetActivateDateTime(linkedPlane, delayTime);
            //飞行参数
            MAVLink.mavlink_formation_cmd_t formationCmd = SyncPilotDataToLinkedPlane(linkedPlaneId);
            linkedPlane?.TCP_SendML(formationCmd, true);
        }

        /// <summary> 组装飞行参数设置指令 </summary>
        private MAVLink.mavlink_formation_cmd_t SyncPilotDataToLinkedPlane(ushort linkedPlaneId)
        {
            int moveSpeed = GameEntry.Setting.GetInt("DroneMoveSpeed", 2);
            int landingSpeedMode = GameEntry.Setting.GetInt("LandingSpeedMode", 0);
            byte autoAvoidance = GameEntry.Setting.GetBool("AutoAvoidance", false) ? (byte)1 : (byte)0;
            int lightIntensity = GameEntry.Setting.GetInt("LightIntensity", 2);
            byte autoLand = GameEntry.Setting.GetBool("AutoLand", true) ? (byte)1 : (byte)0;
            int sensitivity = GameEntry.Setting.GetInt("Sensitivity", 2);
            // Values are packed one per byte, so each must stay below 256 to avoid overlap: param1
            // = moveSpeed | sensitivity<<8 | lightIntensity<<16. With the defaults 2, 2, 2 this
            // gives 2 + 512 + 131072 = 133634.
            int param1 = moveSpeed + (sensitivity << 8) + (lightIntensity << 16);
            // param2 = autoAvoidance | autoLand<<8 | landingSpeedMode<<16. The defaults 0, 1, 0
            // give 256.
            int param2 = autoAvoidance + (autoLand << 8) + (landingSpeedMode << 16);
            // The plane ID is passed as both the start and the end of the target range.
            return CommunicationMgr.MavLink.GetFormationCmd_SET_PARAMETER(param1, param2, linkedPlaneId, linkedPlaneId);
        }

        /// <summary> 请求飞机的激活状态 </summary>
        private async Task GetActivateDateTime(LinkedPlane linkedPlane, byte delayTime = 100)
        {
            // Sends the query, then marks the IP as pending with AckDateTime set to now. The reply
            // through Listen_Plane_Ack_Extend replaces the entry, and Update resets it if no reply
            // arrives within 2 seconds.
            MAVLink.mavlink_plane_command_t activateCmd = CommunicationMgr.MavLink.Plane_Cmd_ActivateStatus(linkedPlane.PlaneID);
            linkedPlane?.TCP_SendML(activateCmd, true);
            string ip = linkedPlane.IPAddressString;
            ActivateInfo activateInfo = new ActivateInfo(true, DateTime.Now, DateTime.MaxValue);
            if (ActivateDict.ContainsKey(ip))
                ActivateDict[ip] = activateInfo;
            else ActivateDict.TryAdd(ip, activateInfo);
            await Task.Delay(delayTime);
        }

        /// <summary> 尝试TCP连接飞机 </summary>
        public void TryConnect(NetDevice device)
        {
            // m_Connecting is set first and cleared on every failure path. On success it stays set
            // until the first plane-status message arrives in Listen_Plane_Status.
            m_Connecting = true;
            // Only idle devices (ConncetState 0) that have an IP are tried.
            if (device.ConncetState != 0 || string.IsNullOrEmpty(device.IPAddressString))
            {
                m_Connecting = false;
                return;
            }
            string ip = device.IPAddressString;
            if (!IPAddress.TryParse(ip, out IPAddress ipAddress))
            {
                Debug.LogError($"Ip地址转换失败,Ip地址{ip}无效! {DateTime.Now:HH:mm:ss:fff}");
                m_Connecting = false;
                return;
            }
            // ConncetState goes from 0 to 1 here while connecting, and to 2 once the socket is
            // connected. Disconnect sets it back to 0.
            device.ConncetState = 1;
            // A device that still has a live TCP client is disconnected with reason 0 instead of
            // reconnected. If it was the linked plane, its SN is also added to UnbindSNCode.
            if (device.tcpClient != null && device.tcpClient.Connected)
            {
                Debug.LogError($"当前飞机{device.SN}并未断开连接,需要主动断开,Ip:{ipAddress}!");
                m_Connecting = false;
                Disconnect(device, 0);
                return;
            }
            Debug.Log($"开始尝试连接飞机{device.SN},Ip:{ipAddress}! {DateTime.Now:HH:mm:ss:fff}");
            // The callback receives the TcpClient through AsyncState.
            CommunicationMgr.TCP.ConnectToDevice(ipAddress, 8888, ar =>
            {
                TcpClient tcpClient = ar.AsyncState as TcpClient;
                if (tcpClient == null)
                {
                    m_Connecting = false;
                    return;
                }
                // A failed connection shows a tip (unless batch upgrading), naming the plane by ID
                // in Formation mode and by SN otherwise, then tears the device down with reason 1.
                if (!tcpClient.Connected)
                {
                    if (!m_BatchUpgrading)
                    {
                        string text = CurrentAppMode == AppMode.Formation
                            ? string.Format(GameEntry.Localization.GetString("90022"), device.t232.plane_id)
                            : string.Format(GameEntry.Localization.GetString("90022"), device.SN);
                        ShowMessageMgr.ShowBlackTip(text, 2.5f);
                    }
                    Debug.Log($"连接飞机TCP失败后断开连接SN:{device.SN},Ip:{device.IPAddressString}!");
                    m_Connecting = false;
                    Disconnect(device, 1);
                }
                else
                {
                    // On success the client is stored, the SN is removed from UnbindSNCode so
                    // auto-connect may pick the device again later, and receiving starts. A
                    // receive failure disconnects with reason 1.
                    device.tcpClient = tcpClient;
                    device.ConncetState = 2;
                    if (UnbindSNCode.Contains(device.SN))
                        UnbindSNCode.Remove(device.SN);
                    CommunicationMgr.TCP.TCPStartReceveMavlinkMsg(device.tcpClient, () =>
                    {
                        Debug.Log($"接收TCP数据失败后断开连接SN:{device.SN},Ip:{device.IPAddressString}!");
                        m_Connecting = false;
                        Disconnect(device, 1);
                    });
                }
                try
                {
                    // EndConnect runs after either branch. An exception from it is logged and
                    // clears m_Connecting.
                    tcpClient.EndConnect(ar);
                }
                catch (Exception e)
                {
                    Debug.LogError("tcpClient.EndConnect error," + e.Message);
                    m_Connecting = false;
                }
            });
        }

        /// <summary>
        /// 断开飞机连接
        /// </summary>
        /// <param name="netDevice"></param>
        /// <param name="unbind">0:主动解绑/1:异常断开/2:切换到微控模式</param>
        public void Disconnect(NetDevice netDevice, byte unbind = 0)
        {
            // Reason 2 starts the 10 second wait that Listen_Broadcast_Plane_Status enforces
            // before auto-connecting again.
            if (unbind == 2)
                m_ReconnectDateTimeWhenRunningMicroPython = DateTime.Now;
            // The device is removed from NetDeviceDict and its TCP state is reset even when it was
            // never linked.
            string ip = netDevice.IPAddressString;
            if (NetDeviceDict.ContainsKey(ip))
                NetDeviceDict.TryRemove(ip, out _);
            CommunicationMgr.TCP.StopReceive(netDevice.tcpClient);
            netDevice.ConncetState = 0;
            netDevice.tcpClient = null;
            // Devices that were not linked stop here: no tip, no LinkedPlane change and no
            // disconnected event.
            if (!UdpPlaneDict.TryRemove(ip, out _))
                return;
            // Formation mode shows a 3 second emergency tip naming the plane by ID, unless batch
            // upgrading. Outside Formation mode, a 3 second tip appears only if the linked plane
            // is not locked, landed or in RC landing.
            if (CurrentAppMode == AppMode.Formation)
            {
                if (!m_BatchUpgrading)
                {
                    DateTime dateTime = DateTime.Now;
                    string text = string.Format(GameEntry.Localization.GetString("90114"), netDevice.PlaneID);
                    ShowMessageMgr.ShowTip(text, () =>
                    {
                        return (DateTime.Now - dateTime).TotalSeconds >= 3d;
                    }, TipItem.TipsLevel.Emergency);
                }
            }
            else if (LinkedPlane != null
                && LinkedPlane.DroneStatus != (byte)DroneStatus.Locked
                && LinkedPlane.DroneStatus != (byte)DroneStatus.Landed
                && LinkedPlane.DroneStatus != (byte)DroneStatus.RcLanding)
            {
                DateTime dateTime = DateTime.Now;
                string text = GameEntry.Localization.GetString("90106");
                ShowMessageMgr.ShowTip(text, () =>
                {
                    return (DateTime.Now - dateTime).TotalSeconds >= 3d;
                }, TipItem.TipsLevel.Immediately);
            }
            // LinkedPlane is cleared when it matches by SN or IP, or when no linked planes remain.
            // Its SN is kept in DisconnectedPlaneSN, and the grace period restarts.
            if (LinkedPlane != null
                && (LinkedPlane.SN == netDevice.SN || LinkedPlane.IPAddressString == ip || UdpPlaneDict.Count == 0))
            {
                DisconnectedPlaneSN = LinkedPlane.SN;
                m_CheckPlaneStatusTime = 5f;
                // Only a user-initiated disconnect (reason 0) records the SN. That stops
                // AutoConnect from picking the device until a TryConnect to it succeeds.
                if (unbind == 0 && !UnbindSNCode.Contains(LinkedPlane.SN))
                    UnbindSNCode.Add(LinkedPlane.SN);
                LinkedPlane = null;
            }
            netDevice.isGetT206 = false;
            SendPlaneDisConnectedEvent(netDevice);
        }
        #endregion

        #region Tools
        /// <summary> 对全部已连接的飞机发送mavlink的消息结构体 <para>消耗时间约为: 0.29±0.02 毫秒</para> /// </summary>
        public void TCP_GroupCastML<T>(T structure, bool isDebug = true) where T : struct
        {
            // Sends the same structure over TCP to every linked plane. Entries without a device
            // are logged and skipped.
            foreach (var item in UdpPlaneDict)
            {
                LinkedPlane linkeDevice = item.Value;
                if (linkeDevice == null || linkeDevice.NetDevice == null)
                {
                    Debug.LogError($"IP地址是{item.Key}的设备为空值,不能向全部已连接的设备发送mavlink消息!");
                }
                else
                {
                    //测试下来,3台设备同时发出,耗时为:0.3毫秒左右
                    linkeDevice.TCP_SendML(structure, isDebug);
                }
            }
        }

        /// <summary> 强制固件升级(生产测试界面/动态加载) </summary>
        public bool ForceDownloadAndUpgradePilotFirmware(params LinkedPlane[] linkedPlanes)
        {
            // Maps each plane to its device, leaving null slots for null planes, then defers to
            // the NetDevice overload.
            if (linkedPlanes == null || linkedPlanes.Length == 0)
                return false;
            NetDevice[] netDevices = new NetDevice[linkedPlanes.Length];
            for (int i = 0; i < netDevices.Length; i++)
            {
                //注意LinkedPlane不一定等于NetDevice
                if (linkedPlanes[i] != null)
                    netDevices[i] = linkedPlanes[i].NetDevice;
            }
            return ForceDownloadAndUpgradePilotFirmware(netDevices);
        }

        /// <summary> 强制固件升级(生产测试界面/动态加载)  </summary>
        public bool ForceDownloadAndUpgradePilotFirmware(params NetDevice[] netDevices)
        {
            if (netDevices == null || netDevices.Length == 0)
                return false;
            // forceVersion is set only when the local firmware info has Force 1 and a non-empty
            // ForceVersion. Its dots are removed so it compares as a digit string.
            LocalFirmwareInfo localFirmwareInfo = GameEntry.ExternalData.LocalFirmwareInfo;
            string forceVersion = null;//静默下载,静默升级版本号
            if (localFirmwareInfo.Force == 1 && !string.IsNullOrEmpty(localFirmwareInfo.ForceVersion))
                forceVersion = localFirmwareInfo.ForceVersion.Replace(".", "");
            // Removing the dots turns "1.5.0.7.1.1.5.0" into "15071150".
            string defaultVersion = "1.5.0.7.1.1.5.0".Replace(".", "");
            foreach (var netDevice in netDevices)
            {
                if (netDevice == null)
                    continue;
                // Devices reporting 0 for both versions are skipped.
                if (netDevice.SystemVersion == 0 && netDevice.FirmwareVersion == 0)
                    continue;
                // Both versions are zero-padded to four digits and joined. SystemVersion 1507 with
                // FirmwareVersion 1149 gives "15071149", which compares below "15071150" and
                // triggers the tip.
                string version = $"{netDevice.SystemVersion:D4}{netDevice.FirmwareVersion:D4}";
                //强制重刷 或 静默升级-版本号低于最低版本号
                if ((!string.IsNullOrEmpty(version) && version.CompareTo(defaultVersion) < 0)
                    || (!string.IsNullOrEmpty(forceVersion) && version.CompareTo(forceVersion) < 0))
                {
                    // The first device found below either minimum shows a tip and returns true at
                    // once. A result of false means no device needed it.
                    string text = GameEntry.Localization.GetString("12348");
                    GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);
                    return true;//强制升级成功
                }
            }
            return false;//无需强制升级
        }

        /// <summary>
        /// 获取飞机的从0开始连续飞机的辅助参数:起始编码、结束编码和经纬度(UWB定位)/坐标点(vio定位)记录值!
        /// </summary>
        /// <param name="startId"></param>
        /// <param name="endId"></param>
        /// <returns></returns>
        public LinkedPlane GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId)
        {
            // Collects the plane IDs of all linked planes that have a device, remembers the one
            // with ID 0 (the last one seen if there are several), and stores the lowest and
            // highest IDs in StartId and EndId. Example: IDs 3, 0, 5 give startId 0 and endId 5,
            // and return the plane with ID 0.
            LinkedPlane zeroPlayne = null;
            List<ushort> idList = new List<ushort>();
            foreach (var item in UdpPlaneDict)
            {
                LinkedPlane linkeDevice = item.Value;
                if (linkeDevice == null || linkeDevice.NetDevice == null)
                {
                    Debug.LogError($"IP地址是{item.Key}的设备为空值,自动跳过字典整理startid和endid、返回编号是0的飞机!");
                }
                else
                {
                    idList.Add(linkeDevice.PlaneID);
                    if (linkeDevice.PlaneID == 0)
                        zeroPlayne = linkeDevice;
                }
            }

            // With no usable planes, both IDs are 0 and null is returned.
            if (idList.Count != 0)
            {
                idList.Sort();
                startId = idList[0];
                endId = idList[idList.Count - 1];
            }
            else
                (endId, startId) = (0, 0);

            StartId = startId;
            EndId = endId;

            return zeroPlayne;
        }

        /// <summary>
        /// 获取飞机的辅助坐标位置
        /// </summary>
        /// <param name="danceStepFolderPath"></param>
        /// <param name="locationMode"></param>
        /// <param name="storeMode"></param>
        /// <param name="startId"></param>
        /// <param name="endId"></param>
        /// <returns>x = latitude,y = longitude,z = altitude</returns>
        public short[] GetAuxSetUp(string danceStepFolderPath, LocationMode locationMode, StoreMode storeMode, out ushort startId, out ushort endId)
        {
            //获取已连接的0号编号飞机&起始编码&结束编码
            LinkedPlane zeroPlayne = GetZeroLinkedPlaneAndStartEndId(out startId, out endId);
            // Returns four shorts in this order: latitude, longitude, altitude, yaw.
            short latitude = 0, longitude = 0, altitude = 0, yaw = 0;
            // In UWB mode the values come from plane 0's t207 position and Yaw, cast to short.
            // Without a plane 0 they stay 0.
            if (locationMode == LocationMode.UWB)
            {
                if (zeroPlayne != null)
                {
                    latitude = (short)zeroPlayne.NetDevice.t207.lat;
                    longitude = (short)zeroPlayne.NetDevice.t207.lon;
                    altitude = (short)zeroPlayne.NetDevice.t207.alt;
                    yaw = (short)zeroPlayne.Yaw;
                }
            }
            else
            {
                // Otherwise the dance-step offset is scaled by 100 and truncated, so (1.25, -0.5)
                // gives 125 and -50. Altitude and yaw stay 0.
                Vector2 v2 = GameEntry.ExternalData.GetDanceStepOffset(storeMode, danceStepFolderPath);
                latitude = (short)(v2.x * 100f);
                longitude = (short)(v2.y * 100f);
            }
            return new short[] { latitude, longitude, altitude, yaw };
        }

        /// <summary>
        /// 是否有正在飞行的飞机
        /// </summary>
        /// <param name="ignoreLanding">忽略降落中</param>
        /// <returns></returns>
        public bool PilotInFlight(bool ignoreLanding = true)
        {
            // With ignoreLanding true, any state other than Locked or Landed counts as flying,
            // RcLanding included. With false, RcLanding is excluded too. Entries without a device
            // are skipped.
            foreach (var item in UdpPlaneDict)
            {
                LinkedPlane linkedPilot = item.Value;
                if (linkedPilot == null || linkedPilot.NetDevice == null)
                    continue;
                if (ignoreLanding ?
                    linkedPilot.DroneStatus != (byte)DroneStatus.Locked
                    && linkedPilot.DroneStatus != (byte)DroneStatus.Landed
                    : linkedPilot.DroneStatus != (byte)DroneStatus.Locked
                    && linkedPilot.DroneStatus != (byte)DroneStatus.Landed
                    && linkedPilot.DroneStatus != (byte)DroneStatus.RcLanding)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取最大相同的飞行器软件版本和固件版本
        /// </summary>
        /// <param name="samePlaneIDList">列表内已连接的飞机编号相同</param>
        /// <param name="maxSameSystem">已连接的飞机中相同最多的系统版本</param>
        /// <param name="maxSameFirmware">已连接的飞机中相同最多的固件版本</param>
        /// <param name="maxSameDanceFileID">已连接的飞机中相同舞蹈文件编号</param>
        public void GetMaxSameValue(out List<ushort> samePlaneIDList, out ushort maxSameSystem, out ushort maxSameFirmware, out string maxSameDanceFileID)
        {
            // The outputs start empty or zero, so every return path leaves them set.
            samePlaneIDList = new List<ushort>();
            (maxSameFirmware, maxSameSystem) = (0, 0);
            maxSameDanceFileID = null;
            var devices = UdpPlaneDict.Values.ToArray();
            if (devices == null || devices.Length == 0)
                return;
            // A single plane returns its own versions and dance name directly, without the repeat
            // requirement applied below.
            if (devices.Length == 1)
            {
                maxSameSystem = devices[0].SystemVersion;
                maxSameFirmware = devices[0].FirmwareVersion;
                maxSameDanceFileID = devices[0].DanceName;
                return;
            }
            // For several planes, each value is counted. samePlaneIDList receives each plane ID
            // that occurs at least twice, added once.
            Dictionary<ushort, ushort> planeIDDict = new Dictionary<ushort, ushort>();
            Dictionary<ushort, ushort> systemDict = new Dictionary<ushort, ushort>();
            Dictionary<ushort, ushort> firmwareDict = new Dictionary<ushort, ushort>();
            Dictionary<string, ushort> danceNameDict = new Dictionary<string, ushort>();
            ushort maxSameSystemCount = 0, maxSameFirmwareCount = 0, maxSameDanceNameCount = 0;
            for (int i = 0; i < devices.Length; i++)
            {
                //相同飞机编号添加到列表
                ushort planeID = devices[i].PlaneID;
                ushort system = devices[i].SystemVersion;
                ushort firmware = devices[i].FirmwareVersion;
                string danceName = devices[i].DanceName;
                if (planeIDDict.ContainsKey(planeID))
                {
                    planeIDDict[planeID]++;
                    if (planeIDDict[planeID] >= 2 && !samePlaneIDList.Contains(planeID))
                        samePlaneIDList.Add(planeID);
                }
                else planeIDDict.Add(planeID, 1);
                //最大相同软件版本 
                if (systemDict.ContainsKey(system))
                {
                    systemDict[system]++;
                    // A value only becomes the result when its count beats the previous best, so
                    // ties keep the value that reached the count first. Example: with systems 5,
                    // 6, 5, 6, the value 5 reaches 2 first and stays the result.
                    if (systemDict[system] > maxSameSystemCount)
                    {
                        maxSameSystemCount = systemDict[system];
                        maxSameSystem = system;
                    }
                }
                else systemDict.Add(system, 1);
                //最大相同固件版本
                if (firmwareDict.ContainsKey(firmware))
                {
                    firmwareDict[firmware]++;
                    if (firmwareDict[firmware] > maxSameFirmwareCount)
                    {
                        maxSameFirmwareCount = firmwareDict[firmware];
                        maxSameFirmware = firmware;
                    }
                }
                else firmwareDict.Add(firmware, 1);
                //最大相同舞蹈文件
                if (!string.IsNullOrEmpty(danceName))
                {
                    // Empty or null dance names are not counted.
                    if (danceNameDict.ContainsKey(danceName))
                    {
                        danceNameDict[danceName]++;
                        if (danceNameDict[danceName] > maxSameDanceNameCount)
                        {
                            maxSameDanceNameCount = danceNameDict[danceName];
                            maxSameDanceFileID = danceName;
                        }
                    }
                    else danceNameDict.Add(danceName, 1);
                }
            }
            // Results are only taken from counts of 2 or more, so when no value repeats they
            // remain 0 or null.
            if (maxSameSystemCount <= 1) maxSameSystem = 0;
            if (maxSameFirmwareCount <= 1) maxSameFirmware = 0;
            if (maxSameDanceNameCount <= 1) maxSameDanceFileID = null;
        }

        /// <summary>
        /// 获取已连接处于连接成功状态飞机位置及惯导坐标
        /// </summary>
        internal List<(int planeId, Vector3 position)> GetAllDronesPosition()
        {
            //获取已连接处于连接成功状态的飞机位置案信息:宇视坐标
            List<(int, Vector3)> linkedPlaneDataList = new List<(int, Vector3)>();
            // Builds one entry per linked plane: its ID and a position with the FP values divided
            // by 100, mapped as x = FP_Y, y = FP_Z, z = FP_X. Example: FP_X 250, FP_Y -100 and
            // FP_Z 150 give (-1, 1.5, 2.5).
            var uwbPointArray = new Vector3[UdpPlaneDict.Count];
            for (int i = 0; i < uwbPointArray.Length; i++)
            {
                var linkedPlane = UdpPlaneDict.Values.ElementAt(i);
                //Z = 高度(厘米), X = 纬度(转换为米), Y = 经度(转换为米)
                uwbPointArray[i] = new Vector3(linkedPlane.FP_Y / 100f, linkedPlane.FP_Z / 100f, linkedPlane.FP_X / 100f);
                linkedPlaneDataList.Add(((int)linkedPlane.PlaneID, uwbPointArray[i]));
            }
            return linkedPlaneDataList;
        }
        #endregion
        /// <summary> 飞机低电量告警是否触发 </summary>
        private bool m_LowBattery;
        /// <summary>开启电量低自动返航标记(电量低时只提示一次) </summary>
        private bool m_AutoLand;
        /// <summary> 开启电量低自动返航最低值 </summary>
        private int m_MinBattery;
        /// <summary> 低电量自动返航，并且点亮低电量灯 </summary>
        private bool m_AutolandWhenLowBattery;
        /// <summary> IMU异常告警是否触发 </summary>
        private bool m_IMUWarning;
        /// <summary> 气压计传感器异常告警是否触发 </summary>
        private bool m_BarometerWarning;
        /// <summary> 超高温告警是否触发 </summary>
        private bool m_HighTemperature;
        /// <summary> 超低温告警是否触发 </summary>
        private bool m_LowTemperature;
        /// <summary> 过低高度告警是否触发 </summary>
        private bool m_NegativeAltitude;
        /// <summary> 过低TOF高度告警是否触发 </summary>
        private bool m_LimitTOFAltitude;
    }
}
