// Stand-in for the dance store's files: each dances.json entry's zip (dancestep_header.dac, dancestep<N>.dac, offset.txt)
// and its GIF preview, made under files/ the first time the list names them, from the entry's dronenum, duration (ms)
// and pattern ("circle" or "wave"). The steps are what a dance file holds: a 44-byte head (version, drone index, seconds,
// 30 fps, drones, ranges) then per frame x, y, z (cm, int16), r, g, b, ctr, yaw (0.01 deg, int16); the header file has
// "V2.0.0", "seconds fps drones channels", the ranges and one MD5 a drone file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApi
{
    public static class DanceFiles
    {
        public const int Fps = 30;
        private static readonly object s_Lock = new object();

        /// <summary>Makes the entry's zip and preview under DIR/files when they are not there (the pattern is not listed).</summary>
        public static void Make(string dataDir, JsonObject dance)
        {
            string zip = (string)dance["file"], gif = (string)dance["preview"], pattern = (string)dance["pattern"] ?? "circle";
            dance.Remove("pattern");
            if (zip == null) return;
            string folder = Path.Combine(dataDir, "files");
            lock (s_Lock)
            {
                if (File.Exists(Path.Combine(folder, zip)) && (gif == null || File.Exists(Path.Combine(folder, gif)))) return;
                int drones = (int)dance["dronenum"];
                double seconds = (int)dance["duration"] / 1000.0;
                var steps = Steps(drones, seconds, pattern);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, zip)));
                File.WriteAllBytes(Path.Combine(folder, zip), Zip(steps, seconds));
                if (gif != null) File.WriteAllBytes(Path.Combine(folder, gif), Preview(steps));
            }
        }

        public struct Frame
        {
            public double X, Y, Z;
            public byte R, G, B;
        }

        // Drone i starts on a 4-wide grid 0.8 m apart, rises to 1 m in 3 s, dances, and lands in the last 3 s.
        public static List<Frame[]> Steps(int drones, double seconds, string pattern)
        {
            int frames = (int)Math.Round(seconds * Fps);
            var steps = new List<Frame[]>();
            for (int i = 0; i < drones; i++)
            {
                double x0 = 0.4 + (i % 4) * 0.8, y0 = 0.4 + (i / 4) * 0.8;
                var f = new Frame[frames];
                for (int k = 0; k < frames; k++)
                {
                    double t = (double)k / Fps, rise = Math.Clamp(Math.Min(t, seconds - t) / 3.0, 0, 1);
                    double dance = rise >= 1 ? t - 3 : 0, a = dance * 0.8 + i * Math.PI / 2;
                    double x = x0, y = y0, z = rise * 1.0;
                    if (pattern == "wave") z += rise >= 1 ? 0.3 * Math.Sin(dance * 2 + i * 0.8) : 0;
                    else if (rise >= 1) { x += 0.3 * Math.Sin(a) - 0.3 * Math.Sin(i * Math.PI / 2); y += 0.3 * Math.Cos(a) - 0.3 * Math.Cos(i * Math.PI / 2); }
                    double hue = (dance * 60 + i * 360.0 / drones) % 360;
                    (byte r, byte g, byte b) = rise > 0 ? Hue(hue) : ((byte)0, (byte)0, (byte)0);
                    f[k] = new Frame { X = x, Y = y, Z = z, R = r, G = g, B = b };
                }
                steps.Add(f);
            }
            return steps;
        }

        private static (byte, byte, byte) Hue(double h)
        {
            double x = 1 - Math.Abs(h / 60 % 2 - 1);
            (double r, double g, double b) = h < 60 ? (1d, x, 0d) : h < 120 ? (x, 1d, 0d) : h < 180 ? (0d, 1d, x) : h < 240 ? (0d, x, 1d) : h < 300 ? (x, 0d, 1d) : (1d, 0d, x);
            return ((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        public static byte[] DanceFile(Frame[] frames, int index, int drones, double seconds, double[] range)
        {
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(new byte[] { 0x02, 0, 0, (byte)index });
            w.Write((float)seconds);
            w.Write((float)Fps);
            w.Write(drones);
            w.Write(8f);
            foreach (double v in range) w.Write((float)v);
            foreach (Frame f in frames)
            {
                w.Write((short)Math.Round(f.X * 100));
                w.Write((short)Math.Round(f.Y * 100));
                w.Write((short)Math.Round(f.Z * 100));
                w.Write(new[] { f.R, f.G, f.B, (byte)0 });
                w.Write((short)0);
            }
            return s.ToArray();
        }

        // minX maxX minY maxY minZ maxZ
        public static double[] Range(List<Frame[]> steps)
        {
            var r = new[] { double.MaxValue, double.MinValue, double.MaxValue, double.MinValue, double.MaxValue, double.MinValue };
            foreach (Frame[] frames in steps)
                foreach (Frame f in frames)
                {
                    r[0] = Math.Min(r[0], f.X); r[1] = Math.Max(r[1], f.X);
                    r[2] = Math.Min(r[2], f.Y); r[3] = Math.Max(r[3], f.Y);
                    r[4] = Math.Min(r[4], f.Z); r[5] = Math.Max(r[5], f.Z);
                }
            return r;
        }

        public static byte[] Zip(List<Frame[]> steps, double seconds)
        {
            double[] range = Range(steps);
            var header = new StringBuilder();
            header.Append("V2.0.0\n");
            header.Append(string.Format(CultureInfo.InvariantCulture, "{0:F6} {1:F1} {2} {2}\n", seconds, (double)Fps, steps.Count));
            header.Append(string.Join(" ", Array.ConvertAll(range, v => v.ToString("F6", CultureInfo.InvariantCulture))) + "\n");
            var s = new MemoryStream();
            using (var archive = new ZipArchive(s, ZipArchiveMode.Create, true))
            {
                for (int i = 0; i < steps.Count; i++)
                {
                    byte[] file = DanceFile(steps[i], i, steps.Count, seconds, range);
                    header.Append(Convert.ToHexString(MD5.HashData(file)) + "\n");
                    Add(archive, $"dancestep{i}.dac", file);
                }
                Add(archive, "dancestep_header.dac", Encoding.UTF8.GetBytes(header.ToString()));
                Add(archive, "offset.txt", Encoding.UTF8.GetBytes("xoffset:0.4\nyoffset:0.4"));
            }
            return s.ToArray();
        }

        private static void Add(ZipArchive archive, string name, byte[] bytes)
        {
            using Stream e = archive.CreateEntry(name).Open();
            e.Write(bytes, 0, bytes.Length);
        }

        // A top view, one frame a second: each drone a 4x4 dot of its colour on a black 64x64 field (1 px = 6 cm).
        public static byte[] Preview(List<Frame[]> steps)
        {
            const int size = 64;
            var palette = new List<(byte, byte, byte)> { (0, 0, 0) };
            var frames = new List<byte[]>();
            for (int k = 0; k < steps[0].Length; k += Fps)
            {
                var pixels = new byte[size * size];
                foreach (Frame[] drone in steps)
                {
                    Frame f = drone[k];
                    int index = palette.IndexOf((f.R, f.G, f.B));
                    if (index < 0 && palette.Count < 256) { palette.Add((f.R, f.G, f.B)); index = palette.Count - 1; }
                    if (index < 0) index = 1;
                    int px = (int)(f.X / 0.06) + 2, py = (int)(f.Y / 0.06) + 2;
                    for (int dy = 0; dy < 4; dy++)
                        for (int dx = 0; dx < 4; dx++)
                            if (px + dx >= 0 && px + dx < size && py + dy >= 0 && py + dy < size) pixels[(py + dy) * size + px + dx] = (byte)index;
                }
                frames.Add(pixels);
            }
            return Gif(size, size, palette, frames);
        }

        // GIF89a, 256-colour global table, looping, 8-bit LZW written as literals with a clear code every 200 codes.
        public static byte[] Gif(int width, int height, List<(byte R, byte G, byte B)> palette, List<byte[]> frames)
        {
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(Encoding.ASCII.GetBytes("GIF89a"));
            w.Write((ushort)width); w.Write((ushort)height);
            w.Write(new byte[] { 0xF7, 0, 0 });
            for (int i = 0; i < 256; i++)
            {
                var c = i < palette.Count ? palette[i] : ((byte)0, (byte)0, (byte)0);
                w.Write(new[] { c.Item1, c.Item2, c.Item3 });
            }
            w.Write(new byte[] { 0x21, 0xFF, 11 }); w.Write(Encoding.ASCII.GetBytes("NETSCAPE2.0")); w.Write(new byte[] { 3, 1, 0, 0, 0 });
            foreach (byte[] pixels in frames)
            {
                w.Write(new byte[] { 0x21, 0xF9, 4, 0, 20, 0, 0, 0 }); // 0.2 s a frame
                w.Write((byte)0x2C); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)width); w.Write((ushort)height); w.Write((byte)0);
                w.Write((byte)8);
                var codes = new MemoryStream();
                int bits = 0, acc = 0;
                void Put(int code) { acc |= code << bits; bits += 9; while (bits >= 8) { codes.WriteByte((byte)acc); acc >>= 8; bits -= 8; } }
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (i % 200 == 0) Put(256);
                    Put(pixels[i]);
                }
                Put(257);
                if (bits > 0) codes.WriteByte((byte)acc);
                byte[] data = codes.ToArray();
                for (int i = 0; i < data.Length; i += 255)
                {
                    int n = Math.Min(255, data.Length - i);
                    w.Write((byte)n); w.Write(data, i, n);
                }
                w.Write((byte)0);
            }
            w.Write((byte)0x3B);
            return s.ToArray();
        }
    }
}
