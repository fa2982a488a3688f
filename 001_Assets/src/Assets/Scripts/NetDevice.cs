/*
 * Holds the latest known state of one networked drone, created from a broadcast status message
 * (t232). Four Update overloads refresh it, one per MAVLink message type: broadcast status, report
 * stats (t207), TCP plane status (t231) and flight data (t206). Most public properties are thin
 * readers over these stored structs. Timestamps recorded by the broadcast and flight-data updates
 * drive the offline checks. The sensor checks test bit flags in t207's sensors_present and
 * sensors_health masks, enforcing flow and TOF health only from a minimum TOF distance upward.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CCommon;
using MAVLink;
using UnityEngine;
using UnityGameFramework.Runtime;

public class NetDevice
{
    /// <summary>
    ///     飞机IP地址 字符串
    /// </summary>
    public string IPAddressString { get; private set; }

    /// <summary>
    ///     飞机SN码
    /// </summary>
    public string SN { get; private set; }

    /// <summary>
    ///     飞机IP地址 字节数组
    /// </summary>
    public byte[] IPAddressBytes { get; private set; }

    /// <summary>
    ///     飞机IP地址
    /// </summary>
    public IPAddress IPAddress { get; private set; }

    /// <summary>
    ///     飞机唯一标识码
    /// </summary>
    public ushort PlaneID => t231.plane_id;

    /// <summary>
    ///     飞机绑定状态 0请求绑定 1请求绑定成功 2请求绑定他人
    /// </summary>
    public byte BindClient => t232.bind_client;

    /// <summary>
    ///     飞机上的WiFi模式 0是AP 1是Station
    /// </summary>
    public byte WiFiMode => t232.wifi_mode;

    /// <summary>
    ///     飞机WIFI信号 数值越大信号越强
    /// </summary>
    public byte WiFiPower => t232.wifi_power;

    /// <summary>
    ///     无人机灯光状态
    /// </summary>
    public byte RGBStatus => t207.rgb_status;

    /// <summary>
    ///     电池电量
    /// </summary>
    public byte BatteryVolume => t207.battery_volumn;

    /// <summary>
    ///     固件版本
    /// </summary>
    public ushort FirmwareVersion => t207.firmware_version;

    /// <summary>
    ///     系统版本
    /// </summary>
    public ushort SystemVersion => t207.system_version;

    /// <summary>
    ///     飞机机载计算机温度
    /// </summary>
    public sbyte Temperature => t207.temperature;

    /// <summary>
    ///     当前正在舞动的ID
    /// </summary>
    public string DanceFileID
    {
        get
        {
            var arr = t207.dance_name;
            // At least four bytes are needed; a null or shorter name yields null rather than a
            // number.
            if (arr == null || arr.Length < 4) return null;
            // The first four bytes form a little-endian int: {1,0,0,0} gives 1 and {0,1,0,0} gives
            // 256. A fourth byte of 0x80 or more makes the number negative.
            var i = arr[3] << 24 | arr[2] << 16 | arr[1] << 8 | arr[0];
            return string.Format("{0}", i);
        }
    }

    /// <summary>
    ///     无人机状态 0待机 1解锁待命 2飞行 3进入摔机保护 4旋停
    /// </summary>
    public byte DroneStatus => t207.drone_status;

    /// <summary>
    ///     心跳UDP通信状态
    /// </summary>
    public int ConncetState;

    /// <summary>
    ///     心跳UDP通信状态值 0未连接 1连接中 2连接成功
    /// </summary>
    public static class ConnectState { public const int Connected = 2; }

    /// <summary>
    ///     TCP对象
    /// </summary>
    public TcpClient tcpClient;

    /// <summary>
    ///     飞机属性信息 心跳协议通信16
    /// </summary>
    public mavlink_broadcast_plane_status_t t232;

    /// <summary>
    ///     飞机属性信息 心跳协议通信16
    /// </summary>
    public mavlink_report_stats_t t207;

    /// <summary>
    ///     飞机属性信息 TCP通信下发心跳
    /// </summary>
    public mavlink_plane_status_t t231;

    /// <summary>
    ///     T232协议最后数据时间
    /// </summary>
    public DateTime T232UpdateTime;

    /// <summary>
    ///     T206协议最后数据时间
    /// </summary>
    public DateTime T206UpdateTime;

    /// <summary>
    /// Seconds before the device counts as offline: 5 for the broadcast heartbeat, and for flight
    /// data 15, 60 or 5 depending on the status passed to CheckTcpIsOffline.
    /// </summary>
    private readonly float UDPWAITCOUNTDOWN = 5f;
    private readonly float TCPWAITCOUNTDOWN = 5f;
    private readonly float TCPWAITCOUNTDOWN02 = 15f;
    private readonly float TCPWAITCOUNTDOWN03 = 60f;

    public NetDevice(IPAddress ipAddress, mavlink_broadcast_plane_status_t t)
    {
        // IPAddress comes from the caller's ipAddress, while IPAddressString is decoded from the
        // payload's ip bytes with NUL padding removed; later broadcasts refresh only the string.
        IPAddress = ipAddress;
        IPAddressBytes = ipAddress.GetAddressBytes();
        IPAddressString = Encoding.UTF8.GetString(t.ip).Replace("\0", "");
        SN = Encoding.UTF8.GetString(t.sn).Replace("\0", "");
        t232 = t;
        // Starting the heartbeat clock here gives a new device a full grace period before
        // CheckUdpIsOffline reports it.
        T232UpdateTime = DateTime.Now;
    }

    /// <summary>
    ///     刷新飞机ip和SN信息
    /// </summary>
    /// <param name="t"></param>
    /// <returns>4ip 2SN 1bindclient</returns>
    public byte Update(mavlink_broadcast_plane_status_t t)
    {
        // The result is a bit mask of what changed: 1 for bind_client, 2 for SN, 4 for IP. For
        // example, a new SN plus a new IP returns 6, and an identical message returns 0.
        byte result = 0;
        if (!t232.bind_client.Equals(t.bind_client)) result++;

        // These comparisons read the old t232, so they must run before t232 is overwritten below.
        if (!CommonExpansion.IsEquals(t232.sn, t.sn))
        {
            SN = Encoding.UTF8.GetString(t.sn).Replace("\0", "");
            result += 2;
        }

        if (!CommonExpansion.IsEquals(t232.ip, t.ip))
        {
            IPAddressString = Encoding.UTF8.GetString(t.ip).Replace("\0", "");
            result += 4;
        }

        t232 = t;
        // Every broadcast refreshes the heartbeat time, even when nothing changed, which keeps
        // CheckUdpIsOffline false.
        T232UpdateTime = DateTime.Now;
        return result;
    }

    public void Update(mavlink_report_stats_t t)
    {
        // No timestamp is recorded for t207, so neither offline check depends on report-stats
        // traffic.
        t207 = t;
    }

    public void Update(mavlink_plane_status_t t)
    {
        t231 = t;
    }

    public void Update(mavlink_report_flight_data_t t)
    {
        // isGetT206 only goes from false to true, arming CheckTcpIsOffline on the first
        // flight-data message.
        if (!isGetT206) isGetT206 = true;
        T206UpdateTime = DateTime.Now;
        t206 = t;
    }

    #region 通信方法

    /// <summary>
    ///     通过心跳协议判断是否离线
    /// </summary>
    /// <returns></returns>
    public bool CheckUdpIsOffline()
    {
        var waitTime = T232UpdateTime.AddSeconds(UDPWAITCOUNTDOWN);
        // With the last broadcast at time t, the device is offline from t + 5 s onward.
        return waitTime <= DateTime.Now;
    }

    /// <summary>
    ///     判断TCP是否离线
    /// </summary>
    /// <returns></returns>
    public bool CheckTcpIsOffline(byte status)
    {
        // Status 0 waits 15 s, status 1 waits 60 s, and any other value waits 5 s.
        var countDown = status == 0x00 ? TCPWAITCOUNTDOWN02 :
                        status == 0x01 ? TCPWAITCOUNTDOWN03 :
                        TCPWAITCOUNTDOWN;
        var waitTime = T206UpdateTime.AddSeconds(countDown);
        // A device that has never sent flight data is never reported offline here, however long
        // ago T206UpdateTime is.
        return isGetT206 && waitTime <= DateTime.Now;
    }

    #endregion

    #region 飞机本地数据区

    #region 飞机传感器数据

    /// <summary>
    ///     是否已经获取206信息
    /// </summary>
    public bool isGetT206;

    /// <summary>
    ///     飞行数据报文
    /// </summary>
    public mavlink_report_flight_data_t t206;

    /// <summary>
    ///     AnO最低限制解除
    /// </summary>
    private bool FlowAndTOFMinAltitude => t206.distance >= 30;

    /// <summary>
    ///     检查IMU加速度计是否有效
    /// </summary>
    /// <returns></returns>
    public bool IMUStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        // Either bit 0x01 or 0x02 counts, and presence and health are tested independently. So
        // present 0x01 with health 0x02 still returns true.
        var s = (a & 0x01) == 0x01 || (a & 0x02) == 0x02;
        var h = (b & 0x01) == 0x01 || (b & 0x02) == 0x02;

        return s && h;
    }

    /// <summary>
    ///     检查光流是否有效
    /// </summary>
    /// <returns></returns>
    public bool FlowStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        var s = (a & 0x20) == 0x20;
        var h = (b & 0x20) == 0x20;

        // Below a TOF distance of 30, the health bit is ignored and presence alone decides; from
        // 30 up, both bits are required.
        if (!FlowAndTOFMinAltitude) return s;
        return s && h;
    }

    /// <summary>
    ///     检查气压计是否有效
    /// </summary>
    /// <returns></returns>
    public bool PressureStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        var s = (a & 0x08) == 0x08;
        var h = (b & 0x08) == 0x08;

        return s && h;
    }

    /// <summary>
    ///     检查TOF是否有效
    /// </summary>
    /// <returns></returns>
    public bool TOFStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        var s = (a & 0x0800) == 0x0800;
        var h = (b & 0x0800) == 0x0800;
        // The same distance rule as FlowStatus lets a present but unhealthy TOF pass while the
        // distance is under 30.
        if (!FlowAndTOFMinAltitude) return s;

        return s && h;
    }

    /// <summary>
    ///     检查速度传感器是否有效
    /// </summary>
    /// <returns></returns>
    public bool BottomCameraStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        var s = (a & 0x80) == 0x80;
        var h = (b & 0x80) == 0x80;

        return s && h;
    }

    /// <summary>
    ///     检查磁力计是否有效
    /// </summary>
    /// <returns></returns>
    public bool MagnetometerStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        var s = (a & 0x04) == 0x04;
        var h = (b & 0x04) == 0x04;

        return s && h;
    }

    public bool QRLocationStatus()
    {
        var a = t207.sensors_present;
        var b = t207.sensors_health;

        // Bit 0x100 lies above the low byte of the masks; both presence and health are required.
        var s = (a & 0x100) == 0x100;
        var h = (b & 0x100) == 0x100;

        return s && h;
    }

    #endregion

    #endregion
}
