// Stand-in for the company's web API: what a person at the server does by typed lines on stdin. `publish app UPOBJECT
// VERSION` and `publish firmware UPOBJECT VERSION` put out a new build: its file is made under files/ (an installer, or a
// drone firmware image whose head names the system and firmware numbers the drone reports, e.g. 1.5.0.7.1.1.6.0 ->
// system 1507, firmware 1160), each build with its own bytes, and /Apps/version or /Pc/Firmware2 offer it (with its
// size and md5) instead of versions.json's entry. `rate KBPS` holds downloads to that speed (0: as fast as it goes);
// `releases` lists what is published.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace WebApi
{
    public sealed partial class Server
    {
        private readonly Dictionary<string, JsonObject> m_Published = new Dictionary<string, JsonObject>(); // by "apps/0", "firmware/2"
        private int m_Build, m_RateKBps;

        public const int AppSize = 4 * 1024 * 1024, FirmwareSize = 512 * 1024;

        public string Typed(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return null;
            lock (m_Lock)
            {
                if (w[0] == "rate" && w.Length == 2 && int.TryParse(w[1], out int rate))
                {
                    m_RateKBps = Math.Max(0, rate);
                    return m_RateKBps > 0 ? $"downloads at {m_RateKBps} KB/s" : "downloads at full speed";
                }
                if (w[0] == "releases")
                    return string.Join("\n", m_Published.Select(kv => kv.Key + " " + kv.Value.ToJsonString()).DefaultIfEmpty("nothing published"));
                if (w[0] == "publish" && w.Length == 4 && (w[1] == "app" || w[1] == "firmware") && int.TryParse(w[2], out int upobject))
                    return w[1] == "app" ? PublishApp(upobject, w[3]) : PublishFirmware(upobject, w[3]);
            }
            return "commands: publish app UPOBJECT VERSION | publish firmware UPOBJECT VERSION | rate KBPS | releases";
        }

        private string PublishApp(int upobject, string version)
        {
            int build = ++m_Build;
            string file = upobject == 1 ? $"DroneApp_{version}.dmg" : $"DroneApp_Setup_{version}.exe";
            byte[] bytes = MakeFile($"DroneApp {version} setup, build {build}\n", AppSize, build);
            m_Published["apps/" + upobject] = new JsonObject
            {
                ["version"] = version, ["versionName"] = version, ["versionCode"] = build.ToString(), ["file"] = file,
                ["records"] = $"Version {version} (build {build}).", ["force"] = 0, ["overReview"] = 0,
            };
            return Published(file, bytes);
        }

        private string PublishFirmware(int upobject, string version)
        {
            string digits = new string(version.Where(char.IsDigit).ToArray());
            if (digits.Length != 8) return "a firmware version has 8 digits, e.g. 1.5.0.7.1.1.6.0";
            int build = ++m_Build;
            string file = $"Firmware_{version}.img";
            byte[] bytes = MakeFile($"[HULA FIRMWARE]\nsystem {digits.Substring(0, 4)}\nfirmware {digits.Substring(4)}\nbuild {build}\n", FirmwareSize, build);
            m_Published["firmware/" + upobject] = new JsonObject
            {
                ["firm"] = new JsonObject { ["version"] = version, ["file"] = file, ["records"] = $"Flight controller firmware {version} (build {build})." },
            };
            return Published(file, bytes);
        }

        // the head, then bytes of the build's own sequence up to the size
        private static byte[] MakeFile(string head, int size, int build)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(head).CopyTo(bytes, 0);
            new Random(build).NextBytes(bytes.AsSpan(256));
            return bytes;
        }

        private string Published(string file, byte[] bytes)
        {
            string path = Path.Combine(m_DataDir, "files", file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return $"published {file}: {bytes.Length} bytes, md5 {Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant()}";
        }

        // versions.json with the published builds in place of its entries
        private JsonNode Versions()
        {
            var versions = LoadData("versions.json") as JsonObject ?? new JsonObject();
            foreach (var kv in m_Published)
            {
                string[] key = kv.Key.Split('/');
                if (!(versions[key[0]] is JsonObject group)) versions[key[0]] = group = new JsonObject();
                group[key[1]] = kv.Value.DeepClone();
            }
            return versions;
        }

        // a download's bytes, at the set rate in 64 KB pieces
        private void WriteFile(HttpListenerResponse response, byte[] bytes)
        {
            int rate = m_RateKBps;
            if (rate <= 0) { Write(response, "application/octet-stream", bytes); return; }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            try
            {
                for (int offset = 0; offset < bytes.Length; offset += 64 * 1024)
                {
                    int n = Math.Min(64 * 1024, bytes.Length - offset);
                    response.OutputStream.Write(bytes, offset, n);
                    Thread.Sleep(n * 1000 / (rate * 1024));
                }
            }
            finally { response.Close(); }
        }
    }
}
