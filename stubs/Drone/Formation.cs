// Stand-in for the drone: its part in a formation show. The QR positioning switch (plane command 1), the dance it
// keeps (the file id after "|" in the uploaded dance's name, reported as report_stats_t.dance_name), the app's time
// (time sync), and drone_status as the app reads it: 0 locked (not in the formation screen), 2 on the ground and ready
// (the app's heartbeat in formation mode), 1 prepared (motors starting), 3 taking off, 4 flying the dance, 9 landing.
// The show plays the kept dance file's steps (x, y, z, rgb a frame at its fps) from the take-off time the app sends.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const byte SwitchQRCmd = 1; // plane_command_t type 1 on, 0 off
        public const byte ShowLocked = 0, ShowPrepared = 1, ShowReady = 2, ShowTakingOff = 3, ShowFlying = 4, ShowLanding = 9;
        private const double LandSeconds = 3;

        private bool m_QrOn = true;
        private byte m_Status = ShowLocked;
        private long m_ClockOffsetMs; // the app's time minus this drone's, from the last time sync
        private DateTime m_TakeOffAt, m_LandedAt;
        private int m_ShownSecond = -1;
        private Show m_Show;

        private static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private sealed class Show
        {
            public float Seconds, Fps;
            public byte[] Bytes;
        }

        // plane command SWITCH_QR: the QR sensor's reading counts only while it is switched on
        private string SwitchQR(bool on)
        {
            m_QrOn = on;
            return $"QR positioning {(on ? "on" : "off")}";
        }

        private ushort ReportedHealth() => m_QrOn ? State.SensorsHealth : (ushort)(State.SensorsHealth & ~DroneState.QR);

        private string m_PendingDanceId; // the dance announced by its file heads, until its file is kept
        private byte[] m_PendingDanceMd5;

        // file heads of a dance: "dancestep0.dac|<file id>"
        private void NoteDanceHeads(mavlink_file_heads_t t)
        {
            if (t.flag != (byte)MAV_CMD.CMD_DOWN_GAIT_FILE_INFO) return;
            string name = t.file_name == null ? "" : Encoding.ASCII.GetString(t.file_name).Replace("\0", "");
            int bar = name.IndexOf('|');
            lock (Lock)
            {
                m_PendingDanceId = bar >= 0 ? name.Substring(bar + 1) : null;
                m_PendingDanceMd5 = t.md5;
            }
        }

        private string DancePath() => KeptPath((byte)MAV_CMD.CMD_DOWN_GAIT_FILE_INFO, "dancestep0.dac");

        // the kept dance's file id (called under Lock): a dance announced is taken once its file is kept whole
        private byte[] DanceName()
        {
            string path = DancePath();
            if (m_PendingDanceId != null && File.Exists(path) && MD5.HashData(File.ReadAllBytes(path)).SequenceEqual(m_PendingDanceMd5 ?? new byte[0]))
            {
                State.DanceFileId = m_PendingDanceId;
                State.Save();
                m_PendingDanceId = null;
                Log($"dance {State.DanceFileId} kept: {new FileInfo(path).Length} bytes");
            }
            uint.TryParse(State.DanceFileId, out uint id);
            return BitConverter.GetBytes(id);
        }

        // formation commands of the show (called under Lock); what it did, for the log, and the ack's result
        private string ShowCommand(mavlink_formation_cmd_t t, ref byte result)
        {
            switch ((MAV_FORM_CMD)t.cmd)
            {
                case MAV_FORM_CMD.CMD_CHANGE_ID:
                    result = 1; // the renumbering screen takes a nonzero result as the new id set
                    return "";
                case MAV_FORM_CMD.CMD_TIME_SYNC:
                    long app = ((long)t.param1 << 32) | (uint)t.param2;
                    m_ClockOffsetMs = app - NowMs();
                    return $" app time {DateTimeOffset.FromUnixTimeMilliseconds(app).LocalDateTime:HH:mm:ss.fff} (offset {m_ClockOffsetMs} ms)";
                case MAV_FORM_CMD.CMD_AUX_SETUP:
                    return $" origin {t.x},{t.y},{t.z} yaw {t.param1}";
                case MAV_FORM_CMD.CMD_ERASE_DANCE:
                    State.DanceFileId = null;
                    return " dance erased";
                case MAV_FORM_CMD.CMD_PREPARE:
                    if (m_Status != ShowReady && m_Status != ShowLocked) return $" ignored: status {m_Status}";
                    m_Status = ShowPrepared;
                    return " motors starting: status 1";
                case MAV_FORM_CMD.CMD_TAKEOFF:
                    m_Show = LoadShow();
                    if (m_Show == null || m_Status != ShowPrepared)
                    {
                        result = 1;
                        return m_Show == null ? " refused: no dance kept" : $" refused: not prepared (status {m_Status})";
                    }
                    long at = (((long)t.param1 << 32) | (uint)t.param2) - m_ClockOffsetMs;
                    m_TakeOffAt = DateTimeOffset.FromUnixTimeMilliseconds(at).LocalDateTime;
                    m_ShownSecond = -1;
                    return $" at {m_TakeOffAt:HH:mm:ss.fff}, dance {State.DanceFileId} of {m_Show.Seconds:F1} s";
                case MAV_FORM_CMD.CMD_LAND:
                    if (m_Status == ShowLocked || m_Status == ShowReady || m_Status == ShowLanding) return $" (status {m_Status})";
                    m_Status = ShowLanding;
                    // Landing here is a fixed wait of LandSeconds from now, where a real drone's
                    // landing lasts until it is down.
                    m_LandedAt = DateTime.Now.AddSeconds(LandSeconds);
                    return " landing: status 9";
            }
            return "";
        }

        // the status a report carries, moved on by the clock (called under Lock)
        private byte ShowStatus()
        {
            DateTime now = DateTime.Now;
            if (m_Status == ShowLocked || m_Status == ShowReady)
            {
                byte idle = AppMode == 2 ? ShowReady : ShowLocked;
                if (idle != m_Status) Log($"status {idle} ({(idle == ShowReady ? "on the ground, ready" : "locked")})");
                m_Status = idle;
            }
            else if (m_Status == ShowPrepared && m_Show != null && m_TakeOffAt != default && now >= m_TakeOffAt)
            {
                m_Status = ShowTakingOff;
                Log("taking off: status 3");
            }
            else if (m_Status == ShowTakingOff || m_Status == ShowFlying)
            {
                double t = (now - m_TakeOffAt).TotalSeconds;
                if (m_Status == ShowTakingOff && t >= LandSeconds) { m_Status = ShowFlying; Log("flying the dance: status 4"); }
                if (t >= m_Show.Seconds - LandSeconds)
                {
                    m_Status = ShowLanding;
                    m_LandedAt = m_TakeOffAt.AddSeconds(m_Show.Seconds);
                    Log("dance over, landing: status 9");
                }
                else if ((int)t != m_ShownSecond)
                {
                    m_ShownSecond = (int)t;
                    Log(Step(t));
                }
            }
            else if (m_Status == ShowLanding && now >= m_LandedAt)
            {
                m_Status = ShowReady;
                m_TakeOffAt = default;
                Log("landed: status 2");
            }
            return m_Status;
        }

        // the dance file's frame at t seconds: 44-byte head, then x, y, z (cm), r, g, b, ctr, yaw a frame
        private string Step(double t)
        {
            int frame = Math.Min((int)(t * m_Show.Fps), (m_Show.Bytes.Length - 44) / 12 - 1);
            int o = 44 + frame * 12;
            byte[] b = m_Show.Bytes;
            return $"show {t:F0} s, frame {frame}: x {BitConverter.ToInt16(b, o) / 100f:F2} y {BitConverter.ToInt16(b, o + 2) / 100f:F2} " +
                $"z {BitConverter.ToInt16(b, o + 4) / 100f:F2} m, led {b[o + 6]},{b[o + 7]},{b[o + 8]}";
        }

        private Show LoadShow()
        {
            string path = DancePath();
            if (State.DanceFileId == null || path == null || !File.Exists(path)) return null;
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length < 56) return null;
            return new Show { Seconds = BitConverter.ToSingle(bytes, 4), Fps = BitConverter.ToSingle(bytes, 8), Bytes = bytes };
        }

    }
}
