// Stand-in for mgGIF (MG.GIF.Decoder, MG.GIF.Image): decodes a GIF's frames one by one through SkiaSharp's
// codec, compositing each frame over the one it depends on as the GIF's disposal rules say. Image.RawImage
// holds the whole canvas in Unity's row order (first row = bottom); Delay is in milliseconds.
using System;
using System.Collections.Generic;
using SkiaSharp;
using UnityEngine;

namespace MG.GIF
{
    public class Image
    {
        public int Width;
        public int Height;
        public int Delay;
        public Color32[] RawImage;

        public Texture2D CreateTexture()
        {
            var texture = new Texture2D(Width, Height, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
            };
            texture.SetPixels32(RawImage);
            texture.Apply();
            return texture;
        }
    }

    public class Decoder : IDisposable
    {
        private SKCodec m_Codec;
        private readonly SKImageInfo m_Info;
        private readonly int m_FrameCount;
        private readonly SKCodecFrameInfo[] m_Frames;
        private readonly Dictionary<int, byte[]> m_Decoded = new Dictionary<int, byte[]>();
        private int m_Next;

        public Decoder(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            m_Codec = SKCodec.Create(new SKMemoryStream(data));
            if (m_Codec == null || m_Codec.EncodedFormat != SKEncodedImageFormat.Gif)
            {
                m_Codec?.Dispose();
                m_Codec = null;
                throw new FormatException("Not a GIF file");
            }
            m_Info = new SKImageInfo(m_Codec.Info.Width, m_Codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            m_Frames = m_Codec.FrameInfo;
            m_FrameCount = Math.Max(1, m_Codec.FrameCount);
        }

        public Image NextImage()
        {
            if (m_Codec == null) throw new ObjectDisposedException(nameof(Decoder));
            if (m_Next >= m_FrameCount) return null;
            int index = m_Next++;
            int required = index < m_Frames.Length ? m_Frames[index].RequiredFrame : -1;
            int size = m_Info.BytesSize;
            byte[] pixels = required >= 0 && m_Decoded.TryGetValue(required, out byte[] prior) ? (byte[])prior.Clone() : new byte[size];
            unsafe
            {
                fixed (byte* p = pixels)
                {
                    var options = required >= 0 ? new SKCodecOptions(index, required) : new SKCodecOptions(index);
                    SKCodecResult result = m_Codec.GetPixels(m_Info, (IntPtr)p, m_Info.RowBytes, options);
                    if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                        throw new FormatException("GIF frame " + index + " could not be decoded: " + result);
                }
            }
            m_Decoded[index] = pixels;

            int w = m_Info.Width, h = m_Info.Height;
            var colors = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4, dst = y * w;
                for (int x = 0; x < w; x++, src += 4)
                    colors[dst + x] = new Color32(pixels[src], pixels[src + 1], pixels[src + 2], pixels[src + 3]);
            }
            int delay = index < m_Frames.Length ? m_Frames[index].Duration : 0;
            return new Image { Width = w, Height = h, Delay = delay, RawImage = colors };
        }

        public void Dispose()
        {
            m_Codec?.Dispose();
            m_Codec = null;
            m_Decoded.Clear();
        }
    }
}
