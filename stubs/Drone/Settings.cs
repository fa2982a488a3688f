// Stand-in for the drone: its Wi-Fi (AP band and channel, channel scan, low power, station mode with a router's name
// and password), the flight settings it keeps (speed, yaw rate, landing speed, light brightness, LEDs, avoidance,
// low-battery landing), its console (console_t commands answered with statustext 139 lines) and its log files
// (every log line goes to the linked app as statustext 139 and into the file of this run, listed over HTTP as media_type 2).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MAVLink;

namespace DroneStandIn
{
    public partial class DroneState
    {
        public byte WiFiChannel { get; set; } // the AP's channel (0: the band's first)
        public string RouterName { get; set; } // the router joined in station mode (wifi_sets_t type 2)
        public string RouterPassword { get; set; }
        public int Speed { get; set; } = 2; // 1 low, 2 medium, 3 high
        public int YawRate { get; set; } = 2; // 1 low, 2 medium, 3 high
        public int LandingSpeed { get; set; } // 0 slow, 1 fast
        public int Brightness { get; set; } = 2; // 1 low, 2 medium, 3 high
        public bool Led { get; set; } = true;
        public bool Avoidance { get; set; }
        public bool BatteryLanding { get; set; } = true;
    }

    public partial class Drone
    {
        // wifi_mode as the app reads it: 0 AP 2.4 GHz, 1 AP 5.8 GHz, 10 AP 5.2 GHz; 2 and 3 are not AP (2: station)
        public const byte Station = 2;
        // the channels of each band, in the order of the scan's answer (2.4 GHz, 5.2 GHz, 5.8 GHz)
        public static readonly Dictionary<byte, byte[]> Channels = new Dictionary<byte, byte[]>
        {
            { 0, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 } },
            { 10, new byte[] { 36, 40, 44, 48 } },
            { 1, new byte[] { 149, 153, 157, 161, 165 } },
        };

        private readonly Random m_Air = new Random();
        private StreamWriter m_LogFile;
        private string m_LogFolder;

        public static event Action<string> Logged;

        public DroneHttp Http { get; private set; }

        public void StartHttp()
        {
            Http = new DroneHttp(m_Ip);
            Http.Start();
        }

        /// <summary>Log files in a folder beside the state file, one per run; listed over HTTP (media_type 2).</summary>
        public void StartLogs(string statePath)
        {
            m_LogFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(statePath)), Path.GetFileNameWithoutExtension(statePath) + "-log");
            Directory.CreateDirectory(m_LogFolder);
            m_LogFile = new StreamWriter(Path.Combine(m_LogFolder, $"{DateTime.Now:yyyyMMdd_HHmmss}.log"), true) { AutoFlush = true };
            Logged += OnLogged;
            Http?.AddFolder("log", m_LogFolder);
            Http?.AddMediaType(2, ListLogs);
        }

        private void OnLogged(string line)
        {
            lock (m_LogFile) m_LogFile.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {line}");
            // the live log to the linked app: statustext holds 50 bytes, so a long line goes as several lines cut between words
            var piece = new StringBuilder();
            byte seq = 0;
            foreach (string word in line.Split(' '))
            {
                if (piece.Length > 0 && Encoding.UTF8.GetByteCount(piece + " " + word) > 49)
                {
                    SendLogLine(piece + "\n", seq++);
                    piece.Clear();
                }
                piece.Append(piece.Length > 0 ? " " : "").Append(word);
            }
            SendLogLine(piece + "\n", seq);
        }

        private void SendLogLine(string piece, byte seq)
        {
            var text = new byte[50];
            byte[] bytes = Encoding.UTF8.GetBytes(piece);
            Array.Copy(bytes, text, Math.Min(50, bytes.Length));
            Send(new mavlink_statustext_t { severity = 6, text = text, id = 139, chunk_seq = seq });
        }

        private string ListLogs(NameValueCollection query)
        {
            var items = new DirectoryInfo(m_LogFolder).GetFiles("*.log").OrderByDescending(f => f.LastWriteTime).Select(f =>
                $"{{\"path\":\"/sdcard/log/{f.Name}\",\"date\":\"{f.LastWriteTime:yyyy-MM-dd HH:mm:ss}\",\"size\":\"{f.Length / 1024.0:F1}KB\",\"name\":\"{f.Name}\"}}");
            return "{\"loglist\":[" + string.Join(",", items) + "]}";
        }

        /// <summary>Wi-Fi plane commands (9, 10, 11, 13, 14, 15, 16); false for the others.</summary>
        private bool OnWiFiCommand(mavlink_plane_command_t t, EndPoint replyTo)
        {
            string what;
            byte result;
            lock (Lock)
            {
                DroneState s = State;
                byte[] channels = Channels.TryGetValue(s.WiFiMode, out byte[] c) ? c : null;
                switch (t.cmd)
                {
                    case 9:
                        {
                            // channel scan: type = the channel in use, extend = 255 - quality of every channel of every band
                            byte current = channels == null ? (byte)0 : s.WiFiChannel == 0 ? channels[0] : s.WiFiChannel;
                            byte[] all = Channels.Values.SelectMany(x => x).ToArray();
                            // Channel quality is drawn at random here, apart from the channel in
                            // use, where the drone measures it on the air.
                            byte[] extend = all.Select(ch => (byte)(255 - (ch == current ? 230 : m_Air.Next(40, 240)))).ToArray();
                            var ack = new mavlink_plane_ack_extend_t(t.token, s.Id, t.cmd, current, channels == null ? (byte)0 : (byte)1, extend);
                            Log($"wifi channel scan: on channel {current}, quality {string.Join(" ", extend.Select(b => 255 - b))} (token {t.token}) -> ack result {ack.result}");
                            Send(ack, replyTo);
                            return true;
                        }
                    case 16:
                        {
                            // the router's name and password ("name|password"), result 0 when none is set
                            bool known = !string.IsNullOrEmpty(s.RouterName);
                            byte[] extend = known ? Encoding.UTF8.GetBytes(s.RouterName + "|" + s.RouterPassword) : null;
                            Log($"router info asked: {(known ? s.RouterName : "none")} (token {t.token}) -> ack result {(known ? 1 : 0)}");
                            Send(new mavlink_plane_ack_extend_t(t.token, s.Id, t.cmd, t.type, known ? (byte)1 : (byte)0, extend), replyTo);
                            return true;
                        }
                    case 10:
                        // station mode: 1 switched, 2 already there, 0 no router to join
                        result = s.WiFiMode == Station ? (byte)2 : string.IsNullOrEmpty(s.RouterName) ? (byte)0 : (byte)1;
                        if (result == 1) s.WiFiMode = Station;
                        what = $"wifi to station mode (router \"{s.RouterName}\")";
                        break;
                    case 11:
                        // the band (type 0 2.4 GHz, 1 5.8 GHz, 10 5.2 GHz) is the wifi_mode announced: 1 switched, 2 already there
                        if (!Channels.ContainsKey(t.type)) { result = 0; what = $"wifi band {t.type} unknown"; break; }
                        result = s.WiFiMode == t.type ? (byte)2 : (byte)1;
                        // As with station mode, only the kept mode and channel change, not any
                        // radio.
                        if (result == 1) { s.WiFiMode = t.type; s.WiFiChannel = 0; }
                        what = $"wifi band -> mode {s.WiFiMode}";
                        break;
                    case 13:
                        // channel switch (type 1 manual, data the channel): 1 done, 0 not a channel of this band
                        result = channels != null && (t.type == 0 || channels.Contains((byte)t.data)) ? (byte)1 : (byte)0;
                        if (result == 1) s.WiFiChannel = t.type == 0 ? (byte)0 : (byte)t.data;
                        what = $"wifi channel {(t.type == 0 ? "auto" : t.data.ToString())} in mode {s.WiFiMode}";
                        break;
                    case 14:
                        s.WiFiLowPower = t.type != 0;
                        result = 0;
                        what = $"wifi low power {s.WiFiLowPower}";
                        break;
                    case 15:
                        s.WiFiBroadcast = t.type != 0;
                        result = 0;
                        what = $"wifi broadcast {(s.WiFiBroadcast ? "on" : "off")}";
                        break;
                    default:
                        return false;
                }
                s.Save();
            }
            Log($"{what} (token {t.token}) -> ack result {result}");
            Send(new mavlink_plane_ack_t(t.token, State.Id, t.cmd, t.type, result), replyTo);
            return true;
        }

        /// <summary>The router's name and password (wifi_sets_t type 2), kept apart from the drone's own AP.</summary>
        private void OnRouterSets(mavlink_wifi_sets_t t, EndPoint replyTo)
        {
            string name = t.name == null ? "" : Encoding.UTF8.GetString(t.name).Replace("\0", "");
            string password = t.password == null ? "" : Encoding.UTF8.GetString(t.password).Replace("\0", "");
            // 0 done, 2 not supported (a WPA password has 8 characters or more)
            byte result = name.Length > 0 && password.Length >= 8 ? (byte)0 : (byte)2;
            lock (Lock)
            {
                if (result == 0)
                {
                    State.RouterName = name;
                    State.RouterPassword = password;
                    State.Save();
                }
            }
            Log($"router set: name \"{name}\" password \"{password}\" -> ack result {result}");
            Send(new mavlink_plane_ack_t(0, State.Id, PlaneCmd.WiFiSets, t.type, result), replyTo);
        }

        /// <summary>The flight settings a formation command changes (called under Lock); what it changed, for the log.</summary>
        private string OnSettingCommand(mavlink_formation_cmd_t t)
        {
            DroneState s = State;
            switch ((MAV_FORM_CMD)t.cmd)
            {
                case MAV_FORM_CMD.CMD_SET_PARAMETER:
                    s.Speed = t.param1 & 0xff;
                    s.YawRate = (t.param1 >> 8) & 0xff;
                    s.Brightness = (t.param1 >> 16) & 0xff;
                    s.Avoidance = (t.param2 & 0xff) != 0;
                    s.BatteryLanding = ((t.param2 >> 8) & 0xff) != 0;
                    s.LandingSpeed = (t.param2 >> 16) & 0xff;
                    return "";
                case MAV_FORM_CMD.CMD_SET_VELOCITY: s.Speed = t.param1; return $" speed {s.Speed}";
                case MAV_FORM_CMD.CMD_SET_YAWRATE: s.YawRate = t.param1; return $" yaw rate {s.YawRate}";
                case MAV_FORM_CMD.CMD_SET_LAND_SPEED: s.LandingSpeed = t.param1; return $" landing speed {s.LandingSpeed}";
                case MAV_FORM_CMD.CMD_SET_RGB_BRIGHTNESS: s.Brightness = t.param1; s.Led = true; return $" brightness {s.Brightness}";
                case MAV_FORM_CMD.CMD_ENABLE_LED: s.Led = true; return " leds on";
                case MAV_FORM_CMD.CMD_DISABLE_LED: s.Led = false; return " leds off";
                case MAV_FORM_CMD.CMD_ENABLE_AVOIDANCE: s.Avoidance = true; return " avoidance on";
                case MAV_FORM_CMD.CMD_DISABLE_AVOIDANCE: s.Avoidance = false; return " avoidance off";
                case MAV_FORM_CMD.CMD_ENABLE_BATTERY_FS: s.BatteryLanding = true; return " low-battery landing on";
                case MAV_FORM_CMD.CMD_DISABLE_BATTERY_FS: s.BatteryLanding = false; return " low-battery landing off";
                default: return "";
            }
        }

        /// <summary>What the drone holds now, one line (console "settings", the stand-in's "status").</summary>
        public string SettingsLine()
        {
            DroneState s = State;
            return $"speed {s.Speed} yaw rate {s.YawRate} landing {s.LandingSpeed} brightness {s.Brightness} leds {(s.Led ? "on" : "off")}" +
                $" avoidance {(s.Avoidance ? "on" : "off")} low-battery landing {(s.BatteryLanding ? "on" : "off")} laser {(s.Laser ? "on" : "off")}" +
                $" video {s.VideoResolution} flicker {s.Flicker}";
        }

        public string WiFiLine()
        {
            DroneState s = State;
            string mode = s.WiFiMode == Station ? $"station on \"{s.RouterName}\"" : $"AP \"{s.Name}\" mode {s.WiFiMode} channel {s.WiFiChannel}";
            return $"wifi {mode} low power {s.WiFiLowPower} broadcast {s.WiFiBroadcast}";
        }

        /// <summary>A console command from the app; the answer goes back as log lines (statustext 139).</summary>
        private void OnConsole(mavlink_console_t t)
        {
            string line = t.text == null ? "" : Encoding.UTF8.GetString(t.text).Replace("\0", "").Trim();
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Log($"console> {line}");
            string answer;
            lock (Lock)
            {
                DroneState s = State;
                switch (w.Length == 0 ? "" : w[0])
                {
                    case "help": answer = "commands: help, version, status, settings, wifi, logs, echo TEXT"; break;
                    case "version": answer = $"system {s.SystemVersion} firmware {s.FirmwareVersion} SN {s.SN}"; break;
                    case "status": answer = $"id {s.Id} battery {s.Battery}% temp {s.Temperature} health 0x{s.SensorsHealth:X4}"; break;
                    case "settings": answer = SettingsLine(); break;
                    case "wifi": answer = WiFiLine(); break;
                    case "logs": answer = string.Join(" ", new DirectoryInfo(m_LogFolder ?? ".").GetFiles("*.log").Select(f => $"{f.Name}({f.Length}B)")); break;
                    case "echo": answer = line.Substring(4).Trim(); break;
                    default: answer = $"unknown command \"{line}\" (help lists them)"; break;
                }
            }
            Log(answer);
        }
    }
}
