// Stand-in for Unity's textures: Texture, Texture2D (real pixel buffer in its format; PNG read/write,
// JPEG size read from its header), RenderTexture (held values), Sprite, Graphics.Blit (copies pixels when both are Texture2D).
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        byte[] m_Data;
        int m_W, m_H;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Alloc(width, height);
        }
        internal override void OnCloned() { m_Data = (byte[])m_Data.Clone(); }

        void Alloc(int w, int h) { m_W = Math.Max(0, w); m_H = Math.Max(0, h); m_Data = new byte[m_W * m_H * Bpp(format)]; }
        static int Bpp(TextureFormat f) => f switch { TextureFormat.Alpha8 => 1, TextureFormat.RGB24 => 3, _ => 4 };

        /// <summary>
        /// Setting width or height does nothing here; Unity throws when they are set on a
        /// Texture2D.
        /// </summary>
        public override int width { get => m_W; set { } }
        public override int height { get => m_H; set { } }

        /// <summary>
        /// Uploads nothing, unlike Unity, which sends the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int w, int h) { Alloc(w, h); return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool mipChain) { format = f; Alloc(w, h); return true; }
        public bool Resize(int w, int h) => Reinitialize(w, h);
        public bool Resize(int w, int h, TextureFormat f, bool mipChain) => Reinitialize(w, h, f, mipChain);

        /// <summary>
        /// Returns the live buffer with the top level only; Unity returns a copy that also holds
        /// any mip levels.
        /// </summary>
        public byte[] GetRawTextureData() => m_Data;
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(data, 0, m_Data, 0, m_Data.Length);
        }
        public void LoadRawTextureData(IntPtr data, int size)
        {
            if (size < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Marshal.Copy(data, m_Data, 0, m_Data.Length);
        }

        public Color GetPixel(int x, int y)
        {
            if (m_W == 0 || m_H == 0) return Color.clear;
            // Always clamps here; Unity clamps or repeats out-of-range coordinates according to
            // wrapMode.
            x = Mathf.Clamp(x, 0, m_W - 1); y = Mathf.Clamp(y, 0, m_H - 1);
            int i = (y * m_W + x) * Bpp(format);
            switch (format)
            {
                case TextureFormat.Alpha8: return new Color32(255, 255, 255, m_Data[i]);
                case TextureFormat.RGB24: return new Color32(m_Data[i], m_Data[i + 1], m_Data[i + 2], 255);
                case TextureFormat.ARGB32: return new Color32(m_Data[i + 1], m_Data[i + 2], m_Data[i + 3], m_Data[i]);
                default: return new Color32(m_Data[i], m_Data[i + 1], m_Data[i + 2], m_Data[i + 3]);
            }
        }
        /// <summary>
        /// Samples one nearest pixel instead of blending four as Unity does; a u or v of 1 lands on
        /// the last pixel through the clamp in GetPixel.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * m_W), (int)(v * m_H));
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_W || y >= m_H) return;
            Color32 c = color;
            int i = (y * m_W + x) * Bpp(format);
            switch (format)
            {
                case TextureFormat.Alpha8: m_Data[i] = c.a; break;
                case TextureFormat.RGB24: m_Data[i] = c.r; m_Data[i + 1] = c.g; m_Data[i + 2] = c.b; break;
                case TextureFormat.ARGB32: m_Data[i] = c.a; m_Data[i + 1] = c.r; m_Data[i + 2] = c.g; m_Data[i + 3] = c.b; break;
                default: m_Data[i] = c.r; m_Data[i + 1] = c.g; m_Data[i + 2] = c.b; m_Data[i + 3] = c.a; break;
            }
        }
        public Color[] GetPixels()
        {
            var r = new Color[m_W * m_H];
            for (int y = 0; y < m_H; y++) for (int x = 0; x < m_W; x++) r[y * m_W + x] = GetPixel(x, y);
            return r;
        }
        public Color32[] GetPixels32()
        {
            var r = new Color32[m_W * m_H];
            for (int y = 0; y < m_H; y++) for (int x = 0; x < m_W; x++) r[y * m_W + x] = GetPixel(x, y);
            return r;
        }
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length && i < m_W * m_H; i++) SetPixel(i % m_W, i / m_W, colors[i]);
        }
        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < m_W * m_H; i++) SetPixel(i % m_W, i / m_W, colors[i]);
        }

        // Copies from the active RenderTexture; nothing is rendered here, so the pixels read are blank.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            // Palette, 16-bit or interlaced PNGs fail here and, not being JPEGs, make this return
            // false; Unity decodes them.
            if (ImageCodec.TryDecodePng(data, out int w, out int h, out var rgba))
            {
                // Always RGBA32 here; Unity loads a PNG as ARGB32 and a JPEG as RGB24.
                format = TextureFormat.RGBA32; Alloc(w, h);
                // PNG rows run top-down, Unity's bottom-up
                for (int y = 0; y < h; y++) Buffer.BlockCopy(rgba, (h - 1 - y) * w * 4, m_Data, y * w * 4, w * 4);
                return true;
            }
            if (ImageCodec.TryJpegSize(data, out w, out h))
            {
                format = TextureFormat.RGBA32; Alloc(w, h);   // pixels of a JPEG are not decoded
                return true;
            }
            return false;
        }

        public byte[] EncodeToPNG()
        {
            var rgba = new byte[m_W * m_H * 4];
            for (int y = 0; y < m_H; y++)
                for (int x = 0; x < m_W; x++)
                {
                    Color32 c = GetPixel(x, m_H - 1 - y);
                    int i = (y * m_W + x) * 4;
                    rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
                }
            return ImageCodec.EncodePng(m_W, m_H, rgba);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        public void MarkRestoreExpected() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Rect textureRect => rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
        // A blank sprite standing for art that is not shipped (used by the prefab loader and Resources).
        internal static Sprite Blank(string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            return new Sprite { texture = t, rect = new Rect(0, 0, 4, 4), name = name };
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing, with or without mat; Unity draws source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    // Small PNG codec (8-bit gray/RGB/RGBA/gray+alpha, non-interlaced) and a JPEG size reader.
    internal static class ImageCodec
    {
        static readonly byte[] Sig = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static bool TryJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }

        internal static bool TryDecodePng(byte[] d, out int w, out int h, out byte[] rgba)
        {
            w = h = 0; rgba = null;
            for (int k = 0; k < 8; k++) if (d[k] != Sig[k]) return false;
            int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = (d[pos] << 24) | (d[pos + 1] << 16) | (d[pos + 2] << 8) | d[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int p = pos + 8;
                if (type == "IHDR")
                {
                    w = (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];
                    h = (d[p + 4] << 24) | (d[p + 5] << 16) | (d[p + 6] << 8) | d[p + 7];
                    bitDepth = d[p + 8]; colorType = d[p + 9]; interlace = d[p + 12];
                }
                else if (type == "IDAT") idat.Write(d, p, len);
                else if (type == "IEND") break;
                pos = p + len + 4;
            }
            int ch = colorType switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            if (w <= 0 || h <= 0 || bitDepth != 8 || ch == 0 || interlace != 0) return false;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var src = raw.ToArray();
            int stride = w * ch;
            if (src.Length < h * (stride + 1)) return false;
            var cur = new byte[stride]; var prev = new byte[stride];
            rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int f = src[y * (stride + 1)];
                Buffer.BlockCopy(src, y * (stride + 1) + 1, cur, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= ch ? cur[x - ch] : 0, b = prev[x], c = x >= ch ? prev[x - ch] : 0;
                    int add = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                    cur[x] = (byte)(cur[x] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = (y * w + x) * 4, s = x * ch;
                    switch (ch)
                    {
                        case 1: rgba[o] = rgba[o + 1] = rgba[o + 2] = cur[s]; rgba[o + 3] = 255; break;
                        case 2: rgba[o] = rgba[o + 1] = rgba[o + 2] = cur[s]; rgba[o + 3] = cur[s + 1]; break;
                        case 3: rgba[o] = cur[s]; rgba[o + 1] = cur[s + 1]; rgba[o + 2] = cur[s + 2]; rgba[o + 3] = 255; break;
                        default: Buffer.BlockCopy(cur, s, rgba, o, 4); break;
                    }
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        internal static byte[] EncodePng(int w, int h, byte[] rgba)
        {
            var ms = new MemoryStream();
            ms.Write(Sig, 0, 8);
            var hdr = new byte[13];
            Be(hdr, 0, w); Be(hdr, 4, h); hdr[8] = 8; hdr[9] = 6;
            Chunk(ms, "IHDR", hdr);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < h; y++) { z.WriteByte(0); z.Write(rgba, y * w * 4, w * 4); }
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; Be(len, 0, data.Length); s.Write(len, 0, 4);
            var td = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, td, 0);
            Buffer.BlockCopy(data, 0, td, 4, data.Length);
            s.Write(td, 0, td.Length);
            var crc = new byte[4]; Be(crc, 0, (int)Crc(td)); s.Write(crc, 0, 4);
        }

        static uint[] s_Table;
        static uint Crc(byte[] data)
        {
            if (s_Table == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                s_Table = t;
            }
            uint r = 0xFFFFFFFFu;
            foreach (var b in data) r = s_Table[(r ^ b) & 0xFF] ^ (r >> 8);
            return r ^ 0xFFFFFFFFu;
        }
    }
}
