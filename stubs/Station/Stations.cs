// Stand-in for a set of UWB base stations: their state and the frames they speak with the app.
// Frames both ways are "AA id len payload sum8" (len counts the whole frame, sum8 adds every byte before it):
//   out: 0x01 system info (band, max number, count, then per station: online<<7|battery, software version x4,
//        hardware version, broadcast on), 0x02 positions (count, then x y z floats in metres, once calibrated),
//        0x03 a scanned station (type 2, number, UUID), 0x04..0x08 replies (result byte);
//   in:  0x03 scan, 0x04 capacity, 0x05 heights (mm), 0x06 calibrate, 0x07 band (also inside the "AF AA" relay
//        frame the app broadcasts to every station), 0x08 number, 0x09 upgrade state, 0x0A positioning/data mode;
//        "7B 7B mode len index data 7D 7D" firmware packets ("<OTA>[UPDATA]" command, then "<OTA>[data]" chunks).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StationStandIn
{
    public sealed class Stations
    {
        private sealed class Station
        {
            public int Number;
            public bool Online = true;
            public int Battery = 100;
            public byte[] Version = { 1, 0, 0, 0 };
            public byte Hardware = 1;
            public float X, Y;
            public short HeightMm;
        }

        private readonly object m_Lock = new object();
        private readonly TextWriter m_Log;
        private readonly List<Station> m_Stations = new List<Station>();
        private readonly List<byte[]> m_Replies = new List<byte[]>();
        private byte m_Band = 1;
        private int m_Capacity;
        private bool m_Calibrated;
        private byte m_Mode;
        private Transfer m_Transfer;
        private readonly List<byte> m_Pending = new List<byte>();

        public string Ssid { get; private set; }
        public string Password { get; private set; }

        public Stations(int count, TextWriter log)
        {
            m_Log = log;
            m_Capacity = count;
            // laid out on a 5 m x 4 m rectangle, corners first (the order the app measures 4/6/8 stations in)
            float[][] layout = { new[] { 0f, 0f }, new[] { 5f, 0f }, new[] { 5f, 4f }, new[] { 0f, 4f }, new[] { 2.5f, 0f }, new[] { 5f, 2f }, new[] { 2.5f, 4f }, new[] { 0f, 2f } };
            for (int i = 0; i < count; i++)
            {
                m_Stations.Add(new Station { Number = i, X = layout[i % 8][0], Y = layout[i % 8][1] });
            }
        }

        public static byte[] Frame(byte id, params byte[] payload)
        {
            var frame = new byte[payload.Length + 4];
            frame[0] = 0xAA;
            frame[1] = id;
            frame[2] = (byte)frame.Length;
            Array.Copy(payload, 0, frame, 3, payload.Length);
            frame[frame.Length - 1] = Sum(frame, 0, frame.Length - 1);
            return frame;
        }

        private static byte Sum(byte[] bytes, int from, int to)
        {
            byte sum = 0;
            for (int i = from; i < to; i++) sum += bytes[i];
            return sum;
        }

        private void Log(string line)
        {
            lock (m_Log) m_Log.WriteLine(line);
        }

        /// <summary>What one connection carries to the app: waiting replies, the system info, the positions (at most 256 bytes, one read).</summary>
        public byte[] Outgoing()
        {
            lock (m_Lock)
            {
                var info = new List<byte> { m_Band, (byte)m_Capacity, (byte)m_Stations.Count };
                foreach (Station s in m_Stations)
                {
                    info.Add((byte)((s.Online ? 0x80 : 0) | (s.Online ? s.Battery : 0)));
                    info.AddRange(s.Version);
                    info.Add(s.Hardware);
                    info.Add(1);
                }
                var bytes = new List<byte>(Frame(0x01, info.ToArray()));
                if (m_Calibrated)
                {
                    var positions = new List<byte> { (byte)m_Stations.Count };
                    foreach (Station s in m_Stations)
                    {
                        positions.AddRange(BitConverter.GetBytes(s.X));
                        positions.AddRange(BitConverter.GetBytes(s.Y));
                        positions.AddRange(BitConverter.GetBytes(s.HeightMm / 1000f));
                    }
                    bytes.AddRange(Frame(0x02, positions.ToArray()));
                }
                while (m_Replies.Count > 0 && bytes.Count + m_Replies[0].Length <= 256)
                {
                    bytes.InsertRange(0, m_Replies[0]);
                    m_Replies.RemoveAt(0);
                }
                return bytes.ToArray();
            }
        }

        /// <summary>The bytes the app sent on one connection (a packet cut at the end waits for the next one).</summary>
        public void Receive(byte[] bytes)
        {
            lock (m_Lock)
            {
                m_Pending.AddRange(bytes);
                byte[] data = m_Pending.ToArray();
                int i = 0;
                while (i < data.Length)
                {
                    int length = PacketLength(data, i);
                    if (length == 0) break;
                    if (length < 0) { i++; continue; }
                    byte[] packet = new byte[length];
                    Array.Copy(data, i, packet, 0, length);
                    if (Handle(packet)) i += length;
                    else i++;
                }
                m_Pending.RemoveRange(0, i);
            }
        }

        // whole length of the packet at i: -1 not a packet start, 0 cut short
        private static int PacketLength(byte[] d, int i)
        {
            int left = d.Length - i, length;
            if (d[i] == 0xAA && left >= 3) length = d[i + 2] < 4 ? -1 : d[i + 2];
            else if (d[i] == 0xAF && left >= 4) length = d[i + 1] != 0xAA ? -1 : BitConverter.ToUInt16(d, i + 2);
            else if (d[i] == 0x7B && left >= 5) length = d[i + 1] != 0x7B ? -1 : 9 + BitConverter.ToUInt16(d, i + 3);
            else return d[i] == 0xAA || d[i] == 0xAF || d[i] == 0x7B ? 0 : -1;
            return length > left ? 0 : length;
        }

        private bool Handle(byte[] p)
        {
            if (p[0] == 0xAA)
            {
                if (Sum(p, 0, p.Length - 1) != p[p.Length - 1]) return false;
                Command(p[1], p.Skip(3).Take(p.Length - 4).ToArray());
                return true;
            }
            if (p[0] == 0xAF)
            {
                if (Sum(p, 0, p.Length - 1) != p[p.Length - 1]) return false;
                int start = 26 + p[12] * 8, length = BitConverter.ToUInt16(p, 15);
                Log($"relay: broadcast to {p[5]} of {length} bytes");
                byte[] inner = p.Skip(start).Take(length).ToArray();
                if (inner.Length > 3 && inner[0] == 0xAA && Sum(inner, 0, inner.Length - 1) == inner[inner.Length - 1])
                    Command(inner[1], inner.Skip(3).Take(inner.Length - 4).ToArray());
                return true;
            }
            if (p[p.Length - 2] != 0x7D || p[p.Length - 1] != 0x7D) return false;
            Firmware(p[5] == 0xFE && p[6] == 0xFF, p.Skip(7).Take(p.Length - 9).ToArray());
            return true;
        }

        private void Reply(byte id, byte result) => m_Replies.Add(Frame(id, result));

        private void Command(byte id, byte[] a)
        {
            switch (id)
            {
                case 0x03:
                    Log($"scan: {(a[3] == 1 ? "start" : "stop")} (target {a[0]}, device type {a[1]}, band {a[2]})");
                    if (a[3] != 1) break;
                    foreach (Station s in m_Stations.Where(s => s.Online))
                    {
                        var found = new List<byte> { 2 };
                        found.AddRange(BitConverter.GetBytes((ushort)s.Number));
                        found.AddRange(BitConverter.GetBytes(0x20250407u));
                        found.AddRange(BitConverter.GetBytes(0x140130u + (uint)m_Stations.IndexOf(s)));
                        m_Replies.Add(Frame(0x03, found.ToArray()));
                    }
                    break;
                case 0x04:
                    bool capacityOk = m_Mode == 0 && (a[0] == 4 || a[0] == 6 || a[0] == 8);
                    if (capacityOk) m_Capacity = a[0];
                    Log($"capacity: {a[0]} asked, {(capacityOk ? "now" : "refused, still")} {m_Capacity}");
                    Reply(0x04, (byte)(capacityOk ? 0 : 1));
                    break;
                case 0x05:
                    int n = a[0];
                    for (int i = 0; i < n && i < m_Stations.Count; i++) m_Stations[i].HeightMm = BitConverter.ToInt16(a, 1 + i * 2);
                    bool heightsOk = n >= m_Stations.Count;
                    Log($"heights: {n} given; stations hold {string.Join(" ", m_Stations.Select(s => $"{s.Number}:{s.HeightMm}mm"))}");
                    Reply(0x05, (byte)(heightsOk ? 1 : 0));
                    break;
                case 0x06:
                    Station off = m_Stations.FirstOrDefault(s => !s.Online || s.HeightMm <= 0);
                    m_Calibrated = off == null;
                    Log(m_Calibrated
                        ? $"calibrate: done; positions {string.Join(" ", m_Stations.Select(s => $"{s.Number}:({s.X},{s.Y},{s.HeightMm / 1000f})"))}"
                        : $"calibrate: failed, station {off.Number} is {(off.Online ? "without a height" : "off line")}");
                    Reply(0x06, (byte)(m_Calibrated ? 1 : 0));
                    break;
                case 0x07:
                    bool bandOk = a[0] != 1 || new byte[] { 1, 2, 3, 4, 5, 7 }.Contains(a[2]);
                    if (a[0] == 1 && bandOk) m_Band = a[2];
                    Log($"band: {(a[0] == 1 ? "write " + a[2] : "read")}, {(bandOk ? "now" : "refused, still")} {m_Band}");
                    Reply(0x07, a[0] == 1 ? (byte)(bandOk ? 1 : 0) : m_Band);
                    break;
                case 0x08:
                    ushort from = BitConverter.ToUInt16(a, 1), to = BitConverter.ToUInt16(a, 3);
                    Station renamed = m_Stations.FirstOrDefault(s => s.Number == from);
                    bool numberOk = renamed != null && m_Stations.All(s => s.Number != to);
                    if (numberOk) renamed.Number = to;
                    Log($"number: {from} -> {to} {(numberOk ? "done" : "refused")}; numbers {string.Join(" ", m_Stations.Select(s => s.Number))}");
                    Reply(0x08, (byte)(numberOk ? 1 : 0));
                    break;
                case 0x09:
                    Log($"upgrade state: {a[0]}");
                    break;
                case 0x0A:
                    m_Mode = a[0];
                    Log($"mode: {(m_Mode == 1 ? "data (firmware)" : "positioning")}");
                    break;
                default:
                    Log($"unknown frame 0x{id:X2}");
                    break;
            }
        }

        private sealed class Transfer
        {
            public int DeviceType, Way;
            public byte[] AppVersion;
            public readonly Dictionary<int, byte[]> Parts = new Dictionary<int, byte[]>();
            public readonly Dictionary<int, int> Received = new Dictionary<int, int>();
        }

        private static int Sum16(byte[] b) => b.Take(b.Length - 2).Sum(x => x) & 0xFFFF;

        private void Firmware(bool last, byte[] d)
        {
            string head = Encoding.ASCII.GetString(d, 0, Math.Min(13, d.Length));
            if (head == "<OTA>[UPDATA]")
            {
                if (Sum16(d) != BitConverter.ToUInt16(d, d.Length - 2)) { Log("firmware: update command with a bad sum"); return; }
                m_Transfer = new Transfer { DeviceType = d[20], Way = d[29], AppVersion = new[] { d[30], d[31], (byte)0, (byte)0 } };
                Log($"firmware: update command for {(d[20] == 2 ? "stations" : "tags")} ({(d[29] == 1 ? "this station" : "the others, relayed")}), app {d[30]}.{d[31]}, bootloader {d[27]}.{d[28]}, downgrade {d[46]}");
                return;
            }
            if (!head.StartsWith("<OTA>[data]") || m_Transfer == null) { Log($"firmware: {d.Length} bytes out of a transfer"); return; }
            if (Sum16(d) != BitConverter.ToUInt16(d, d.Length - 2)) { Log("firmware: chunk with a bad sum"); return; }
            if (d[29] == 1)
            {
                for (int i = 55; i < d.Length - 2; i++) d[i] = (byte)(d[i] ^ (byte)((3 * i * i + 2 * i + 1) * (d[(i - 55) % 55] + 0x55)));
            }
            int part = d[21] * 2 + d[26], total = BitConverter.ToInt32(d, 42), start = BitConverter.ToInt32(d, 47), size = BitConverter.ToUInt16(d, 51);
            if (!m_Transfer.Parts.TryGetValue(part, out byte[] bin)) m_Transfer.Parts[part] = bin = new byte[total];
            Array.Copy(d, 55, bin, start, size);
            m_Transfer.Received[part] = m_Transfer.Received.GetValueOrDefault(part) + size;
            if (!last) return;
            foreach (var kv in m_Transfer.Parts)
            {
                Log($"firmware: {(kv.Key / 2 == 1 ? "app" : "bootloader")} bin {kv.Key % 2}: {m_Transfer.Received[kv.Key]} of {kv.Value.Length} bytes, md5 {Convert.ToHexString(MD5.HashData(kv.Value)).ToLowerInvariant()}");
            }
            bool whole = m_Transfer.Parts.All(kv => m_Transfer.Received[kv.Key] == kv.Value.Length);
            IEnumerable<Station> taking = m_Transfer.Way == 1 ? m_Stations.Take(1) : m_Stations.Skip(1);
            if (whole) foreach (Station s in taking) s.Version = (byte[])m_Transfer.AppVersion.Clone();
            Log($"firmware: {(whole ? "taken" : "incomplete, not taken")}; versions {string.Join(" ", m_Stations.Select(s => $"{s.Number}:{string.Join(".", s.Version)}"))}");
            m_Transfer = null;
        }

        public void WiFi(string text)
        {
            Log($"wifi: received {text}");
            string body = text.Trim().Trim('"');
            string ssid = null, password = null;
            foreach (string part in body.Split(','))
            {
                if (part.StartsWith("ssid:")) ssid = part.Substring(5);
                else if (part.StartsWith("passwd:")) password = part.Substring(7);
            }
            lock (m_Lock)
            {
                if (ssid == null || password == null) { Log("wifi: not a router name and password"); return; }
                Ssid = ssid;
                Password = password;
            }
            Log($"wifi: stations join router \"{ssid}\" with password \"{password}\"");
        }

        /// <summary>A typed line: what a person does to the stations.</summary>
        public void Type(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            lock (m_Lock)
            {
                Station s = w.Length > 1 && int.TryParse(w[1], out int index) && index >= 0 && index < m_Stations.Count ? m_Stations[index] : null;
                switch (w[0])
                {
                    case "offline" when s != null: s.Online = false; break;
                    case "online" when s != null: s.Online = true; break;
                    case "battery" when s != null && w.Length > 2: s.Battery = Math.Clamp(int.Parse(w[2]), 0, 100); break;
                    case "version" when s != null && w.Length > 2: s.Version = w[2].Split('.').Select(byte.Parse).Concat(new byte[4]).Take(4).ToArray(); break;
                    case "status": break;
                    default: Log("commands: offline N, online N, battery N PERCENT, version N A.B.C.D, status, quit"); return;
                }
                Log($"band {m_Band}, capacity {m_Capacity}, mode {(m_Mode == 1 ? "data" : "positioning")}, calibrated {m_Calibrated}, router {(Ssid == null ? "none" : $"\"{Ssid}\"")}");
                for (int i = 0; i < m_Stations.Count; i++)
                {
                    Station t = m_Stations[i];
                    Log($"  station {i}: number {t.Number}, {(t.Online ? "on line" : "off line")}, battery {t.Battery}%, version {string.Join(".", t.Version)}, height {t.HeightMm} mm");
                }
            }
        }
    }
}
