// Stand-in for OpenCV for Unity's Utils.texture2DToMat (OpenCVForUnity.UnityUtils): copies a Texture2D's pixels
// into an 8-bit Mat (4, 3 or 1 channels), flipping rows since a texture's first row is its bottom.
using System;
using OpenCVForUnity.CoreModule;
using UnityEngine;

namespace OpenCVForUnity.UnityUtils
{
    public static class Utils
    {
        public static void texture2DToMat(Texture2D texture2D, Mat mat, bool flip = true)
        {
            if (texture2D == null || mat == null) throw new ArgumentNullException(texture2D == null ? nameof(texture2D) : nameof(mat));
            int w = texture2D.width, h = texture2D.height;
            if (mat.cols() != w || mat.rows() != h) throw new ArgumentException("The Mat and the Texture2D must be the same size.");
            if (mat.Depth != CvType.CV_8U || mat.Channels == 2) throw new ArgumentException("The Mat must be CV_8UC1, CV_8UC3 or CV_8UC4.");
            Color32[] pixels = texture2D.GetPixels32();
            int ch = mat.Channels;
            byte[] data = mat.Data;
            for (int y = 0; y < h; y++)
            {
                int srcRow = flip ? h - 1 - y : y;
                for (int x = 0; x < w; x++)
                {
                    Color32 p = pixels[srcRow * w + x];
                    int o = (y * w + x) * ch;
                    if (ch == 1) { data[o] = (byte)Math.Round(0.299 * p.r + 0.587 * p.g + 0.114 * p.b); continue; }
                    data[o] = p.r; data[o + 1] = p.g; data[o + 2] = p.b;
                    if (ch == 4) data[o + 3] = p.a;
                }
            }
        }
    }
}
