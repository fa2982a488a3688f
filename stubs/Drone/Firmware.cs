// Stand-in for the drone: installing a flight controller firmware the app sent (file heads with type flag 0, the file
// kept as <state>-files/0/Firmware.img) on plane command 12, answered with plane_ack_t.result as the app reads it:
// 1 installed (the app then sends the reboot), 2 that firmware is the one installed already, 0 not installed (no kept
// image, an image that is not a firmware, battery under 30%). The installed image is kept beside the state file
// (<state>-firmware.img); at each reboot the drone runs it: the system and firmware numbers it reports come from the
// image's head ("system 1507", "firmware 1160").
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const byte UpgradeCmd = 12, UpgradeFailed = 0, UpgradeDone = 1, UpgradeRepeated = 2;
        public const byte MinUpgradeBattery = 30;
        public const int InstallMs = 1500;

        private string InstalledFirmwarePath => Path.ChangeExtension(State.GetPath(), null) + "-firmware.img";

        /// <summary>The system and firmware numbers in a firmware image's head, or null when it is not a firmware image.</summary>
        public static (ushort System, ushort Firmware)? FirmwareVersionOf(byte[] image)
        {
            if (image == null || image.Length < 64) return null;
            string[] head = Encoding.ASCII.GetString(image, 0, 256 > image.Length ? image.Length : 256).Split('\n');
            if (head[0] != "[HULA FIRMWARE]") return null;
            ushort? Number(string key) => head.Where(l => l.StartsWith(key + " ")).Select(l => ushort.TryParse(l.Substring(key.Length + 1), out ushort v) ? v : (ushort?)null).FirstOrDefault();
            ushort? system = Number("system"), firmware = Number("firmware");
            return system.HasValue && firmware.HasValue ? (system.Value, firmware.Value) : null;
        }

        private void OnUpgrade(mavlink_plane_command_t t, EndPoint replyTo)
        {
            string kept = KeptPath(0, "Firmware.img");
            new Thread(() =>
            {
                byte result;
                string what;
                lock (Lock)
                {
                    byte[] image = File.Exists(kept) ? File.ReadAllBytes(kept) : null;
                    var version = FirmwareVersionOf(image);
                    byte[] installed = File.Exists(InstalledFirmwarePath) ? File.ReadAllBytes(InstalledFirmwarePath) : null;
                    if (image == null) { result = UpgradeFailed; what = "no firmware file kept"; }
                    else if (version == null) { result = UpgradeFailed; what = $"{kept} is not a firmware image"; }
                    else if (State.Battery < MinUpgradeBattery) { result = UpgradeFailed; what = $"battery {State.Battery}% under {MinUpgradeBattery}%"; }
                    else if (installed != null && installed.SequenceEqual(image) ||
                             installed == null && version.Value == (State.SystemVersion, State.FirmwareVersion))
                    {
                        result = UpgradeRepeated;
                        what = $"firmware {Dotted(version.Value.System, version.Value.Firmware)} installed already";
                    }
                    else
                    {
                        File.WriteAllBytes(InstalledFirmwarePath, image);
                        result = UpgradeDone;
                        what = $"firmware {Dotted(version.Value.System, version.Value.Firmware)} (md5 {Hex(MD5.HashData(image))}) installed, runs after the reboot";
                    }
                }
                if (result != UpgradeFailed) Thread.Sleep(InstallMs);
                Log($"upgrade (token {t.token}): {what} -> ack result {result}");
                Send(new mavlink_plane_ack_t(t.token, State.Id, t.cmd, t.type, result), replyTo);
            }) { IsBackground = true }.Start();
        }

        // at a reboot: the installed image's numbers become the reported ones
        private void BootFirmware()
        {
            lock (Lock)
            {
                var version = File.Exists(InstalledFirmwarePath) ? FirmwareVersionOf(File.ReadAllBytes(InstalledFirmwarePath)) : null;
                if (version == null || version.Value == (State.SystemVersion, State.FirmwareVersion)) return;
                Log($"booting firmware {Dotted(version.Value.System, version.Value.Firmware)} (was {Dotted(State.SystemVersion, State.FirmwareVersion)})");
                State.SystemVersion = version.Value.System;
                State.FirmwareVersion = version.Value.Firmware;
                State.Save();
            }
        }

        public static string Dotted(ushort system, ushort firmware) => string.Join(".", $"{system:D4}{firmware:D4}".ToCharArray());
    }
}
