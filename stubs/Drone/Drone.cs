// Stand-in for the drone: its links with the app (UDP announce/heartbeat/commands, one TCP client), the acks and reports.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const int TcpPort = 8888, UdpPort = 8085, AppPort = 8668, AckDelayMs = 20;

        public readonly DroneState State;
        public readonly object Lock = new object();
        private readonly IPAddress m_Ip, m_Broadcast;
        private readonly MavlinkParse m_Parse = new MavlinkParse();
        private Socket m_Udp, m_UdpBroadcast;
        private TcpListener m_Listener;
        private TcpClient m_Client;
        private readonly object m_SendLock = new object();
        private volatile bool m_Running;
        private MAV_RGB_STATUS m_Rgb = MAV_RGB_STATUS.ON;
        private DateTime m_Resume; // announcing and linking resume at this time after a reboot
        public DateTime LastAppHeartbeat { get; private set; }
        public byte AppMode { get; private set; }
        public EndPoint ClientEndPoint => m_Client?.Client.RemoteEndPoint;
        public int DrainSeconds; // battery loses 1% every DrainSeconds while linked (0: off)
        public string AppTime { get; private set; } // the time the app last synced (time sync command)

        public Drone(IPAddress ip, IPAddress broadcast, DroneState state)
        {
            m_Ip = ip;
            m_Broadcast = broadcast;
            State = state;
        }

        public void Start()
        {
            m_Running = true;
            m_Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };
            m_Udp.Bind(new IPEndPoint(m_Ip, UdpPort));
            // messages the app sends to the broadcast address reach every drone that listens there
            try
            {
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(m_Broadcast, UdpPort));
                m_UdpBroadcast = s;
            }
            catch (SocketException e) { Log($"no broadcast listener on {m_Broadcast}:{UdpPort}: {e.Message}"); }
            m_Listener = new TcpListener(m_Ip, TcpPort);
            m_Listener.Start();
            new Thread(() => UdpLoop(m_Udp)) { IsBackground = true }.Start();
            if (m_UdpBroadcast != null) new Thread(() => UdpLoop(m_UdpBroadcast)) { IsBackground = true }.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(TickLoop) { IsBackground = true }.Start();
            StartFileTransfer();
        }

        public void Stop()
        {
            m_Running = false;
            Unlink("drone stopped");
            m_Listener?.Stop();
            m_Udp?.Close();
            m_UdpBroadcast?.Close();
            m_FileListener?.Stop();
            m_FixedUdp?.Close();
        }

        public static void Log(string text) { Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {text}"); Logged?.Invoke(text); }

        #region links
        private void AcceptLoop()
        {
            while (m_Running)
            {
                TcpClient client;
                try { client = m_Listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                client.NoDelay = true;
                lock (Lock)
                {
                    if (m_Client != null || DateTime.Now < m_Resume)
                    {
                        // bound to another app already (or rebooting): refuse
                        Log($"tcp {client.Client.RemoteEndPoint} refused: {(m_Client != null ? "bound to " + ClientEndPoint : "rebooting")}");
                        client.Close();
                        continue;
                    }
                    m_Client = client;
                }
                Log($"tcp link from {client.Client.RemoteEndPoint}: bound");
                SendReports(true);
                new Thread(() => TcpLoop(client)) { IsBackground = true }.Start();
            }
        }

        private void TcpLoop(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                while (m_Running)
                {
                    MAVLinkMessage msg = m_Parse.ReadPacket(stream);
                    if (msg == null) break;
                    Handle(msg, client.Client.RemoteEndPoint, false);
                }
            }
            catch (Exception) { }
            lock (Lock)
            {
                if (m_Client != client) return;
            }
            Unlink("tcp link closed by the app");
        }

        public void Unlink(string why)
        {
            TcpClient client;
            lock (Lock)
            {
                client = m_Client;
                m_Client = null;
            }
            if (client == null) return;
            client.Close();
            Log($"{why}: unbound");
        }

        public void Reboot(int seconds)
        {
            Unlink("rebooting");
            BootFirmware();
            lock (Lock) m_Resume = DateTime.Now.AddSeconds(seconds);
        }

        private void UdpLoop(Socket socket)
        {
            var buffer = new byte[65536];
            while (m_Running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = socket.ReceiveFrom(buffer, ref from); }
                catch (Exception) { if (!m_Running) return; continue; }
                var stream = new MemoryStream(buffer, 0, n);
                MAVLinkMessage msg;
                while ((msg = m_Parse.ReadPacket(stream)) != null)
                    Handle(msg, from, true);
            }
        }

        private void Send<T>(T msg, EndPoint udpTo = null) where T : struct
        {
            message_info info = MAVLINK_MESSAGE_INFOS.GetMessageInfo(typeof(T));
            byte[] packet = m_Parse.GenerateMAVLinkPacket20((MAVLINK_MSG_ID)info.msgid, msg, m_Ip.GetAddressBytes()[3]);
            if (udpTo != null)
            {
                try { m_Udp.SendTo(packet, udpTo); } catch (Exception e) { Log($"udp send to {udpTo} failed: {e.Message}"); }
                return;
            }
            TcpClient client = m_Client;
            if (client == null) return;
            try
            {
                lock (m_SendLock) client.GetStream().Write(packet, 0, packet.Length);
            }
            catch (Exception) { }
        }
        #endregion

        #region reports
        private void TickLoop()
        {
            long tick = 0;
            DateTime lastDrain = DateTime.Now;
            while (m_Running)
            {
                Thread.Sleep(200);
                tick++;
                bool rebooting = DateTime.Now < m_Resume;
                if (tick % 5 == 0 && !rebooting) Announce();
                if (m_Client == null) { lastDrain = DateTime.Now; continue; }
                FlightTick(0.2);
                SendReports(tick % 5 == 0);
                if (DrainSeconds > 0 && (DateTime.Now - lastDrain).TotalSeconds >= DrainSeconds)
                {
                    lastDrain = DateTime.Now;
                    lock (Lock)
                    {
                        if (State.Battery > 0) State.Battery--;
                        State.Save();
                    }
                    Log($"battery {State.Battery}%");
                }
            }
        }

        private void Announce()
        {
            mavlink_broadcast_plane_status_t t;
            lock (Lock)
            {
                t = new mavlink_broadcast_plane_status_t
                {
                    plane_id = State.Id,
                    bind_client = m_Client == null ? (byte)0xff : (byte)1,
                    wifi_mode = State.WiFiMode,
                    wifi_power = State.WiFiLowPower ? (byte)0 : (byte)1, // 0 low (14 dBm), as the app reads it
                    sn = Encoding.UTF8.GetBytes(State.SN),
                    ip = Encoding.UTF8.GetBytes(m_Ip.ToString()),
                };
            }
            Send(t, new IPEndPoint(m_Broadcast, AppPort));
        }

        // flight data 5 times a second; link status and stats once a second (full)
        private void SendReports(bool full)
        {
            mavlink_plane_status_t status;
            mavlink_report_stats_t stats;
            lock (Lock)
            {
                status = new mavlink_plane_status_t { plane_id = State.Id, capacity = State.Capacity, occupied = State.Occupied };
                stats = new mavlink_report_stats_t
                {
                    flight_time = State.FlightTime,
                    drone_id = State.Id,
                    firmware_version = State.FirmwareVersion,
                    system_version = State.SystemVersion,
                    sensors_present = State.SensorsPresent,
                    sensors_health = ReportedHealth(),
                    drone_status = AppMode == 2 && FlightStatus == Locked ? ShowStatus() : FlightStatus,
                    battery_volumn = State.Battery,
                    temperature = State.Temperature,
                    rgb_status = (byte)m_Rgb,
                    dance_name = DanceName(),
                };
            }
            if (full)
            {
                Send(status);
                Send(stats);
            }
            Send(FlightData());
        }
        #endregion

        #region messages from the app
        private void Handle(MAVLinkMessage msg, EndPoint from, bool udp)
        {
            // answers to UDP messages go to the app's UDP port at the sender's address
            EndPoint replyTo = udp ? new IPEndPoint(((IPEndPoint)from).Address, AppPort) : null;
            switch (msg.data)
            {
                case mavlink_app_heartbeat_t t:
                    LastAppHeartbeat = DateTime.Now;
                    AppMode = t.mode;
                    break;
                case mavlink_manual_control_t t:
                    OnSticks(t);
                    break;
                case mavlink_line_walking_t t:
                    OnLineWalking(t, replyTo);
                    break;
                case mavlink_color_track_target_t t:
                    OnColorTrack(t);
                    break;
                case mavlink_plane_command_t t:
                    OnPlaneCommand(t, replyTo);
                    break;
                case mavlink_plane_ack_extend_t t:
                    OnAckExtend(t, replyTo);
                    break;
                case mavlink_formation_cmd_t t when IsProgramBlock(t, udp): OnProgramBlock(t, replyTo); break;
                case mavlink_formation_cmd_t t:
                    OnFormationCommand(t, replyTo, udp);
                    break;
                case mavlink_file_heads_t t: NoteDanceHeads(t); OnFileHeads(t, replyTo); break;
                case mavlink_broadcast_plane_status_t t: OnPythonStop(t, from); break;
                case mavlink_wifi_sets_t t:
                    OnWiFiSets(t, replyTo);
                    break;
                case mavlink_console_t t:
                    OnConsole(t);
                    break;
                case mavlink_longitude_latitude_t t:
                    lock (Lock)
                    {
                        State.Longitude = t.longitude;
                        State.Latitude = t.latitude;
                        State.Save();
                    }
                    Log($"location {t.longitude:F6},{t.latitude:F6}");
                    break;
                case null:
                    Log($"unknown message id {msg.msgid} from {from}");
                    break;
                default:
                    Log($"{msg.data.GetType().Name} from {from} (not handled by this drone)");
                    break;
            }
        }

        private void OnPlaneCommand(mavlink_plane_command_t t, EndPoint replyTo)
        {
            if (OnWiFiCommand(t, replyTo)) return;
            string what;
            lock (Lock)
            {
                switch (t.cmd)
                {
                    case PlaneCmd.Activate:
                        Log($"activation state asked: {(State.Activated ? "activated " + State.ActivateTime : "not activated")}");
                        SendActivateState(t.token, replyTo);
                        return;
                    case PlaneCmd.VideoResolution: State.VideoResolution = t.type; what = $"video resolution {t.type}"; break;
                    case PlaneCmd.ScreenFlicker: State.Flicker = t.type; what = $"anti-flicker {t.type}"; break;
                    case PlaneCmd.Laser:
                        if (t.type != 0) State.Laser = t.type == 1;
                        what = t.type == 0 ? "laser shot" : $"laser {(State.Laser ? "on" : "off")}";
                        break;
                    case SwitchQRCmd: what = SwitchQR(t.type != 0); break;
                    case MicroPythonCmd: OnMicroPython(t, replyTo); return;
                    case UpgradeCmd: OnUpgrade(t, replyTo); return;
                    case SwitchRtpCmd: case TakePhotoCmd: case VideoRecordCmd: OnCamera(t, replyTo); return;
                    case PlaneCmd.ShutdownReboot: what = t.type == 0 ? "reboot" : "shutdown"; break;
                    default: what = $"plane command {t.cmd} type {t.type} data {t.data}"; break;
                }
                State.Save();
            }
            // 0: done (1 busy, 2 not supported, as the app reads plane_ack_t.result)
            Log($"{what} (token {t.token}) -> ack result 0");
            Send(new mavlink_plane_ack_t(t.token, State.Id, t.cmd, t.type, 0), replyTo);
            if (t.cmd != PlaneCmd.ShutdownReboot) return;
            if (t.type != 0)
            {
                Log("powered off by the app");
                Stop();
                Environment.Exit(0);
            }
            Reboot(5);
        }

        // activation state: type 1 (activation needed), result 1 activated / 0 not, extend = activation time
        private void SendActivateState(uint token, EndPoint replyTo)
        {
            bool activated;
            byte[] time;
            lock (Lock)
            {
                activated = State.Activated;
                time = Encoding.UTF8.GetBytes(activated ? State.ActivateTime ?? "" : "");
            }
            var ack = new mavlink_plane_ack_extend_t(token, State.Id, PlaneCmd.Activate, 1, activated ? (byte)1 : (byte)0, time);
            // over Wi-Fi the answer takes a few ms: the app notes that it asked only after sending the question
            new Thread(() => { Thread.Sleep(AckDelayMs); Send(ack, replyTo); }) { IsBackground = true }.Start();
        }

        private void OnAckExtend(mavlink_plane_ack_extend_t t, EndPoint replyTo)
        {
            string extend = t.extend == null ? "" : Encoding.UTF8.GetString(t.extend).Replace("\0", "");
            if (t.cmd == PlaneCmd.TimeSync)
            {
                AppTime = extend;
                Log($"time synced by the app: {extend}");
                return;
            }
            if (t.cmd == PlaneCmd.Activate)
            {
                // the app sends the network time it got from the server; type 1 activate (2 in developer mode), 0 cancel
                bool ok = t.type == 0 || DateTime.TryParse(extend, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
                lock (Lock)
                {
                    if (ok)
                    {
                        State.Activated = t.type != 0;
                        State.ActivateTime = t.type != 0 ? extend : null;
                        State.Save();
                    }
                }
                Log(!ok ? $"activation refused: no valid time in \"{extend}\" (type {t.type})"
                    : t.type == 0 ? "activation cancelled" : $"activated at {extend} (type {t.type})");
                if (ok)
                {
                    SendActivateState(t.token, replyTo);
                }
                else
                {
                    Send(new mavlink_plane_ack_extend_t(t.token, State.Id, t.cmd, 1, 0, null), replyTo);
                }
                return;
            }
            Log($"plane ack extend cmd {t.cmd} type {t.type} \"{extend}\" (not handled by this drone)");
        }

        private void OnFormationCommand(mavlink_formation_cmd_t t, EndPoint replyTo, bool udp)
        {
            // a command for a range of drones (sent to the broadcast address too): only those in the range answer
            if (udp && (State.Id < t.start_id || State.Id > t.end_id)) return;
            // in the formation screen the show takes take-off and landing (Formation.cs); else the flight does (Flight.cs)
            if (!(AppMode == 2 && FlightStatus == Locked && (t.cmd == (byte)MAV_FORM_CMD.CMD_TAKEOFF || t.cmd == (byte)MAV_FORM_CMD.CMD_LAND)) && OnFlightCommand(t, replyTo)) return;
            string what = ((MAV_FORM_CMD)t.cmd).ToString();
            byte result = 0;
            lock (Lock)
            {
                what += OnSettingCommand(t);
                what += ShowCommand(t, ref result);
                switch ((MAV_FORM_CMD)t.cmd)
                {
                    case MAV_FORM_CMD.CMD_SET_PARAMETER:
                        State.Param1 = t.param1;
                        State.Param2 = t.param2;
                        what += $" speed {t.param1 & 0xff} sensitivity {(t.param1 >> 8) & 0xff} light {(t.param1 >> 16) & 0xff}" +
                            $" avoidance {t.param2 & 0xff} autoland {(t.param2 >> 8) & 0xff} landing {(t.param2 >> 16) & 0xff}";
                        break;
                    case MAV_FORM_CMD.CMD_CHANGE_ID:
                        State.Id = (ushort)t.param1;
                        what += $" -> id {State.Id}";
                        break;
                    case MAV_FORM_CMD.CMD_ENABLE_LED:
                    case MAV_FORM_CMD.CMD_CANCEL_RGB:
                        m_Rgb = MAV_RGB_STATUS.ON;
                        break;
                    case MAV_FORM_CMD.CMD_DISABLE_LED:
                        m_Rgb = MAV_RGB_STATUS.OFF;
                        break;
                    case MAV_FORM_CMD.CMD_SET_RGB:
                        m_Rgb = (MAV_RGB_STATUS)t.param2;
                        what += $" {m_Rgb} rgb {t.x},{t.y},{t.z} for {t.param1} s";
                        break;
                }
                State.Save();
            }
            // 0: done, as the app reads formation_cmd_ack_t.result
            Log($"{what} (token {t.token}, ids {t.start_id}-{t.end_id}) -> ack result {result}");
            Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, result, t.mode), replyTo);
        }

        private void OnWiFiSets(mavlink_wifi_sets_t t, EndPoint replyTo)
        {
            if (t.type == 2) { OnRouterSets(t, replyTo); return; }
            string name = t.name == null ? "" : Encoding.UTF8.GetString(t.name).Replace("\0", "");
            string password = t.password == null ? "" : Encoding.UTF8.GetString(t.password).Replace("\0", "");
            bool setName = t.type == 1 || t.type == 2 || t.type == 4;
            bool setPassword = t.type == 1 || t.type == 2 || t.type == 3;
            // 0 done, 1 busy, 2 not supported (as the app reads the ack)
            byte result = (setName || setPassword) && (!setName || name.Length > 0) && (!setPassword || password.Length >= 8) ? (byte)0 : (byte)2;
            lock (Lock)
            {
                if (result == 0)
                {
                    if (setName) State.Name = name;
                    if (setPassword) State.Password = password;
                    State.Save();
                }
            }
            Log($"wifi set type {t.type}: name \"{name}\" password \"{password}\" -> ack result {result}");
            Send(new mavlink_plane_ack_t(0, State.Id, PlaneCmd.WiFiSets, t.type, result), replyTo);
        }
        #endregion
    }
}
