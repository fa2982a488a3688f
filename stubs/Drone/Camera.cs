// Stand-in for the drone: its camera and media. Plane command 5 takes a photo, 6 starts (type 1) / stops (type 0) a
// recording, each answered with plane_ack_extend_t (result 1 accepted, 0 refused, 2 still busy; extend: the file name);
// plane command 3 switches the live video on (type 1) / off (0): real H.264 over RTP (payload 98) to the linked app's
// address, port 9000 + 2·id, of what the camera sees (a grey floor; a marker card when one is typed in view). The pictures and clips are made by Debian's `ffmpeg` from a test pattern, kept in a media
// folder beside the state file (picture/, video/ and their thumbnails under .thumb/), listed over HTTP
// (http.cgi?media_type=0 pictures, 1 videos, &page=N), served ("/picture/NAME", "/video/NAME", "/.thumb/...") and
// deleted (http.cgi?del_type=0|1&filename=NAME).
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MAVLink;
using System.Text.Json;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const byte SwitchRtpCmd = 3, TakePhotoCmd = 5, VideoRecordCmd = 6;
        public const int PageSize = 20;

        private string m_MediaFolder;
        private Process m_Rtp;
        private DateTime? m_RecordStart;
        private volatile bool m_CameraBusy;
        private volatile int[] m_Marker;
        private volatile bool[] m_MarkerCells;

        /// <summary>The media folder beside the state file, listed and served over HTTP.</summary>
        public void StartCamera()
        {
            string state = State.GetPath();
            m_MediaFolder = Path.Combine(Path.GetDirectoryName(state), Path.GetFileNameWithoutExtension(state) + "-media");
            foreach (string kind in new[] { "picture", "video" })
            {
                Directory.CreateDirectory(Path.Combine(m_MediaFolder, kind));
                Directory.CreateDirectory(Path.Combine(m_MediaFolder, ".thumb", kind));
                Http?.AddFolder(kind, Path.Combine(m_MediaFolder, kind));
            }
            Http?.AddFolder(".thumb", Path.Combine(m_MediaFolder, ".thumb"));
            Http?.AddMediaType(0, q => MediaAnswer("picture", q));
            Http?.AddMediaType(1, q => MediaAnswer("video", q));
            new Thread(RtpWatch) { IsBackground = true }.Start();
        }

        private void OnCamera(mavlink_plane_command_t t, EndPoint replyTo)
        {
            if (t.cmd == SwitchRtpCmd)
            {
                string what = t.type != 0 ? StartRtp() : StopRtp("switched off by the app");
                Log($"{what} (token {t.token}) -> ack result 0");
                Send(new mavlink_plane_ack_t(t.token, State.Id, t.cmd, t.type, 0), replyTo);
                return;
            }
            byte result;
            string name = null;
            lock (Lock)
            {
                if (m_CameraBusy) result = 2;
                else if (t.cmd == TakePhotoCmd) { result = 1; name = FileName(".jpg"); }
                else if (t.type != 0) { result = m_RecordStart == null ? (byte)1 : (byte)0; if (result == 1) m_RecordStart = DateTime.Now; }
                else if (m_RecordStart == null) result = 0;
                else
                {
                    result = 1;
                    name = FileName(".mp4");
                }
                if (name != null) m_CameraBusy = true;
            }
            string doing = t.cmd == TakePhotoCmd ? "photo" : t.type != 0 ? "recording start" : "recording stop";
            if (name == null)
            {
                Log($"{doing} (token {t.token}) -> ack result {result}");
                Send(new mavlink_plane_ack_extend_t(t.token, State.Id, t.cmd, t.type, result, Encoding.UTF8.GetBytes("")), replyTo);
                return;
            }
            // the photo (or the clip of the recorded time) is made, then acked with its name
            new Thread(() =>
            {
                double seconds = 0;
                if (t.cmd == VideoRecordCmd)
                {
                    lock (Lock) seconds = Math.Clamp((DateTime.Now - m_RecordStart.Value).TotalSeconds, 1, 30);
                }
                string error = t.cmd == TakePhotoCmd ? MakePhoto(name) : MakeClip(name, seconds);
                byte r = error == null ? result : (byte)0;
                lock (Lock)
                {
                    m_CameraBusy = false;
                    if (t.cmd == VideoRecordCmd) m_RecordStart = null;
                }
                long size = error == null ? new FileInfo(MediaPath(name)).Length : 0;
                Log(error == null ? $"{doing}: {name} ({size} bytes{(seconds > 0 ? $", {seconds:F1} s" : "")}) (token {t.token}) -> ack result {r}"
                    : $"{doing} failed: {error} (token {t.token}) -> ack result {r}");
                Send(new mavlink_plane_ack_extend_t(t.token, State.Id, t.cmd, t.type, r, Encoding.UTF8.GetBytes(error == null ? name : "")), replyTo);
            }) { IsBackground = true }.Start();
        }

        private static string FileName(string extension) => DateTime.Now.ToString("yyyyMMdd_HHmmss_f", CultureInfo.InvariantCulture) + extension;

        private string MediaPath(string name) => Path.Combine(m_MediaFolder, name.EndsWith(".mp4") ? "video" : "picture", name);

        private string ThumbPath(string name) => Path.Combine(m_MediaFolder, ".thumb", name.EndsWith(".mp4") ? "video" : "picture", Path.ChangeExtension(name, ".jpg"));

        private string MakePhoto(string name) =>
            RunFfmpeg($"-f lavfi -i testsrc=size=1280x720:rate=1 -frames:v 1 \"{MediaPath(name)}\" -vf scale=160:90 -frames:v 1 \"{ThumbPath(name)}\"");

        private string MakeClip(string name, double seconds) =>
            RunFfmpeg($"-f lavfi -i testsrc=size=640x360:rate=30:duration={seconds.ToString("F1", CultureInfo.InvariantCulture)} " +
                $"-c:v libx264 -preset ultrafast -pix_fmt yuv420p \"{MediaPath(name)}\" -vf scale=160:90 -frames:v 1 \"{ThumbPath(name)}\"");

        private static string RunFfmpeg(string args)
        {
            try
            {
                using Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y " + args) { RedirectStandardError = true, UseShellExecute = false });
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode == 0 ? null : $"ffmpeg exit {p.ExitCode}: {err.Trim()}";
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>The answer to http.cgi?media_type=0|1: a page of the list, newest first; or a deletion (del_type).</summary>
        private string MediaAnswer(string kind, NameValueCollection query)
        {
            string folder = Path.Combine(m_MediaFolder, kind);
            if (query["del_type"] != null)
            {
                string name = Path.GetFileName(query["filename"] ?? "");
                string file = Path.Combine(folder, name);
                bool found = name.Length > 0 && File.Exists(file);
                if (found)
                {
                    File.Delete(file);
                    File.Delete(ThumbPath(name));
                }
                Log($"{kind} {name}: {(found ? "deleted" : "not found")}");
                return JsonSerializer.Serialize(new { result = found ? 0 : 1, filename = name });
            }
            int.TryParse(query["page"], out int page);
            var files = new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.Name).Skip(page * PageSize).Take(PageSize).ToArray();
            var list = files.Select(f => new
            {
                path = $"/sdcard/{kind}/{f.Name}",
                thumb_path = $"/sdcard/.thumb/{kind}/{Path.ChangeExtension(f.Name, ".jpg")}",
                date = f.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                size = string.Format(CultureInfo.InvariantCulture, "{0:F2}MB", f.Length / 1024f / 1024f),
                name = f.Name,
            });
            Log($"{kind} list page {page}: {string.Join(", ", files.Select(f => $"{f.Name} {f.Length}"))}");
            return JsonSerializer.Serialize(new { snaplist = list });
        }

        private string StartRtp()
        {
            StopRtp(null);
            if (!(ClientEndPoint is IPEndPoint app)) return "live video: no app linked";
            int port = 9000 + 2 * State.Id;
            int width = State.VideoResolution == 0 ? 640 : 1280, height = State.VideoResolution == 0 ? 360 : 720;
            // the camera's frames go to the encoder's standard input; closing it, or the drone's end, stops the encoder
            var info = new ProcessStartInfo("ffmpeg", $"-hide_banner -loglevel error -f rawvideo -pix_fmt gray -s {width}x{height} -r 30 -i - " +
                "-c:v libx264 -preset ultrafast -tune zerolatency -profile:v baseline -pix_fmt yuv420p -g 30 -bf 0 -bsf:v dump_extra " +
                $"-payload_type 98 -f rtp rtp://{app.Address}:{port}") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            try
            {
                Process p = Process.Start(info);
                lock (Lock) m_Rtp = p;
                new Thread(() => Film(p, width, height)) { IsBackground = true }.Start();
            }
            catch (Exception e) { return "live video failed: " + e.Message; }
            return $"live video on: H.264 {width}x{height} RTP to {app.Address}:{port}";
        }

        // 30 frames a second of what is in view: a grey floor, and the marker card where one was put
        private void Film(Process encoder, int width, int height)
        {
            var frame = new byte[width * height];
            var clock = Stopwatch.StartNew();
            try
            {
                Stream input = encoder.StandardInput.BaseStream;
                for (long n = 1; ; n++)
                {
                    Array.Fill(frame, (byte)200);
                    int[] marker = m_Marker;
                    bool[] cells = m_MarkerCells;
                    if (marker != null) DrawMarker(frame, width, height, cells, marker[0], marker[1], marker[2]);
                    input.Write(frame, 0, frame.Length);
                    input.Flush();
                    long wait = n * 1000 / 30 - clock.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                }
            }
            catch (Exception) { } // the encoder's input was closed: the stream was switched off
        }

        // the card: a black square with the design's light cells inside its black border
        private static void DrawMarker(byte[] frame, int width, int height, bool[] cells, int cx, int cy, int side)
        {
            int n = (int)Math.Sqrt(cells.Length), count = n + 2, left = cx - side / 2, top = cy - side / 2;
            for (int y = Math.Max(0, top); y < Math.Min(height, top + side); y++)
                for (int x = Math.Max(0, left); x < Math.Min(width, left + side); x++)
                {
                    int r = (y - top) * count / side, c = (x - left) * count / side;
                    bool light = r > 0 && c > 0 && r <= n && c <= n && cells[(r - 1) * n + c - 1];
                    frame[y * width + x] = light ? (byte)255 : (byte)0;
                }
        }

        /// <summary>Typed: a marker card (its design's cells, 1 light, row by row) put in view at X, Y, SIDE pixels wide; or none.</summary>
        public string Marker(string[] w)
        {
            if (w.Length == 2 && w[1] == "none")
            {
                m_Marker = null;
                return "no marker in view";
            }
            int n = w.Length == 5 ? (int)Math.Sqrt(w[4].Length) : 0;
            if (n == 0 || n * n != w[4].Length || w[4].Any(ch => ch != '0' && ch != '1')) throw new FormatException();
            m_MarkerCells = w[4].Select(ch => ch == '1').ToArray();
            m_Marker = new[] { int.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]) };
            return $"marker {n}x{n} in view at {w[1]},{w[2]}, {w[3]} pixels wide";
        }

        private string StopRtp(string why)
        {
            Process p;
            lock (Lock)
            {
                p = m_Rtp;
                m_Rtp = null;
            }
            if (p == null) return "live video off";
            try
            {
                p.StandardInput.Close();
                if (!p.WaitForExit(2000)) p.Kill();
            }
            catch (Exception) { }
            p.Dispose();
            if (why != null) Log($"live video off: {why}");
            return "live video off";
        }

        // the stream ends with the app's link
        private void RtpWatch()
        {
            while (m_Running)
            {
                Thread.Sleep(500);
                if (m_Rtp != null && m_Client == null) StopRtp("the app unlinked");
            }
            StopRtp("drone stopped");
        }
    }
}
