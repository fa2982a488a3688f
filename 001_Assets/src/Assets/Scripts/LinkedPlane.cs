/*
 * Wraps one NetDevice and exposes its telemetry as read-only properties. Each property reads the
 * device's current status structs at access time, so values change whenever NetDevice.Update
 * replaces those structs. The structs are t207 report stats, t206 flight data, and t231/t232 plane
 * status. Sending is handed to CommunicationMgr's UDP and TCP senders, with this plane's NetDevice
 * as the target.
 */
using System.Net;
using System.Net.Sockets;

/// <summary>
/// 已连接的飞机
/// </summary>
public class LinkedPlane
{
    public NetDevice NetDevice { get; private set; }

    public ushort PlaneID => NetDevice.PlaneID;

    public byte BindClient => NetDevice.BindClient;

    /// <summary>
    /// FP_X, FP_Y, FP_Z and Yaw come from the t207 report-stats struct, not from t206, so they
    /// refresh only when a mavlink_report_stats_t update arrives.
    /// </summary>
    public short FP_X => NetDevice.t207.x;

    public short FP_Y => NetDevice.t207.y;

    public short FP_Z => NetDevice.t207.z;

    public ushort Yaw => NetDevice.t207.yaw;

    public string SN => NetDevice.SN;

    public string IPAddressString => NetDevice.IPAddressString;

    public IPAddress IPAddress => NetDevice.IPAddress;

    public byte[] IPAddressBytes => NetDevice.IPAddressBytes;

    public ushort FirmwareVersion => NetDevice.FirmwareVersion;

    public ushort SystemVersion => NetDevice.SystemVersion;

    public byte BatteryVolume => NetDevice.BatteryVolume;

    public string DanceName => NetDevice.DanceFileID;

    public ushort SensorsPresent => NetDevice.t207.sensors_present;

    public ushort SensorsHealth => NetDevice.t207.sensors_health;

    public sbyte Temperature => NetDevice.t207.temperature;

    public byte DroneStatus => NetDevice.DroneStatus;

    /// <summary>
    /// Altitude and TOFAltitude read t206, which keeps its default value until the first
    /// flight-data update reaches NetDevice.
    /// </summary>
    public short Altitude => NetDevice.t206.z;

    public short TOFAltitude => NetDevice.t206.distance;

    public byte WiFiMode => NetDevice.WiFiMode;

    public int ConncetState => NetDevice.ConncetState;

    public TcpClient TcpClient => NetDevice.tcpClient;

    /// <summary>
    /// The setter is private and only this constructor assigns it, so a LinkedPlane stays bound to
    /// the NetDevice it was created with.
    /// </summary>
    public LinkedPlane(NetDevice netDevice)
    {
        NetDevice = netDevice;
    }

    #region 通信相关

    /// <summary>
    /// UDP单向发送飞机消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="structure"></param>
    /// <param name="port"></param>
    /// <param name="isLog"></param>
    public  void UDP_SendML<T>(T structure, int port = 8085, bool isLog = true)
        where T : struct => CommunicationMgr.UDP.Send_MLStructure(structure, NetDevice, port, isLog);

    /// <summary>
    /// TCP单向发送飞机消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="structure"></param>
    /// <param name="isLog"></param>
    public  void TCP_SendML<T>(T structure, bool isLog = true)
        where T : struct => CommunicationMgr.TCP.SendMavlinkMsg(structure, NetDevice, isLog);

    #endregion
}
