// Stand-in for the drone: what the drone keeps across restarts, in a JSON file (the --state path).
using System;
using System.IO;
using System.Text.Json;

namespace DroneStandIn
{
    public class DroneState
    {
        // sensor bits of report_stats_t.sensors_present / sensors_health, as the app reads them (NetDevice)
        public const ushort Imu = 0x01 | 0x02, Magnetometer = 0x04, Barometer = 0x08, Flow = 0x20, BottomCamera = 0x80,
            QR = 0x100, TOF = 0x800;

        public string SN { get; set; }
        public ushort Id { get; set; }
        // Wi-Fi (AP) name and password, set by wifi_sets_t
        public string Name { get; set; }
        public string Password { get; set; } = "12345678";
        public byte WiFiMode { get; set; } // 0 AP, 1 station
        public bool WiFiBroadcast { get; set; } = true;
        public byte WiFiBand { get; set; }
        public bool WiFiLowPower { get; set; }
        public bool Activated { get; set; }
        public string ActivateTime { get; set; }
        public byte Battery { get; set; } = 100;
        public sbyte Temperature { get; set; } = 35;
        public ushort SensorsPresent { get; set; } = Imu | Magnetometer | Barometer | Flow | BottomCamera | QR | TOF;
        public ushort SensorsHealth { get; set; } = Imu | Magnetometer | Barometer | Flow | BottomCamera | QR | TOF;
        public ushort SystemVersion { get; set; } = 1507;
        public ushort FirmwareVersion { get; set; } = 1150;
        // storage in KiB
        public uint Capacity { get; set; } = 8 * 1024 * 1024;
        public uint Occupied { get; set; } = 1536 * 1024;
        // total flight time in microseconds
        public ulong FlightTime { get; set; }
        // settings the app pushes after linking
        public int Param1 { get; set; }
        public int Param2 { get; set; }
        public bool Laser { get; set; }
        public byte VideoResolution { get; set; }
        public byte Flicker { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }

        private string m_Path;
        private static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { WriteIndented = true };

        public static DroneState Load(string path, ushort id, byte ipLast)
        {
            DroneState s = File.Exists(path) ? JsonSerializer.Deserialize<DroneState>(File.ReadAllText(path)) : null;
            if (s == null)
            {
                s = new DroneState { Id = id, SN = $"2508050000{ipLast:D2}" };
                s.Name = "Hula-" + s.SN.Substring(s.SN.Length - 5);
            }
            s.m_Path = Path.GetFullPath(path);
            return s;
        }

        public string GetPath() => m_Path;

        public void Save()
        {
            string dir = Path.GetDirectoryName(m_Path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            string tmp = m_Path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, s_Json));
            File.Move(tmp, m_Path, true);
        }
    }
}
