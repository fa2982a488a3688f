// Stands in for the drone's live video in the AR scene until frames come over RTP: `frame marker X Y SIDE` puts in
// the AR scene's VideoPlayer texture the frame its decoder would fill (640x360, a light background with the AR
// scene's marker, its centre at X, Y and SIDE pixels wide, as the app reads the frame after flipping it), `frame none`
// one without the marker. The first frame plays the player's "playing" status, as the decoder does when its first
// frame is out.
using System;
using System.Globalization;
using System.Reflection;
using com.zalbevia.f09.ar;
using com.zalbevia.f09.videocode;
using OpenCVMarkerBasedAR;
using UnityEngine;

namespace Start
{
    public static class ARFrames
    {
        public const int Width = 640, Height = 360;
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        public static string Show(string args)
        {
            ARModule module = UnityEngine.Object.FindObjectOfType<ARModule>();
            VideoPlayer player = module != null ? module.GetComponent<VideoPlayer>() : null;
            if (player == null || module == null)
            {
                return "no AR scene";
            }
            string[] words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            byte[] rgb = Background();
            if (words.Length == 4 && words[0] == "marker")
            {
                float x = float.Parse(words[1], CultureInfo.InvariantCulture), y = float.Parse(words[2], CultureInfo.InvariantCulture);
                int side = int.Parse(words[3], CultureInfo.InvariantCulture);
                Draw(rgb, module.markerSettings[0].markerDesign, x, y, side);
            }
            else if (words.Length != 1 || words[0] != "none")
            {
                return "frame marker X Y SIDE | frame none";
            }

            Texture2D texture = player.Texture2D;
            bool first = texture == null;
            if (first)
            {
                texture = new Texture2D(Width, Height, TextureFormat.RGB24, false);
                typeof(VideoPlayer).GetField("texture2D", Private).SetValue(player, texture);
            }
            texture.LoadRawTextureData(rgb);
            texture.Apply();
            if (first)
            {
                if (typeof(VideoPlayer).GetField("_OnPlaying", Private).GetValue(player) == null)
                {
                    typeof(VideoPlayer).GetField("texture2D", Private).SetValue(player, null);
                    return "the video is not asked for yet";
                }
                typeof(VideoPlayer).GetMethod("_OnStatusChange", Private).Invoke(player, new object[] { DecodeStatus.PLAYING });
            }
            return "frame " + args;
        }

        private static byte[] Background()
        {
            var rgb = new byte[Width * Height * 3];
            for (int i = 0; i < rgb.Length; i++) rgb[i] = 200;
            return rgb;
        }

        // The marker as the drone's camera delivers it: mirrored left to right (the app flips the frame back) and
        // with the texture's first row at the bottom.
        private static void Draw(byte[] rgb, MarkerDesign design, float cx, float cy, int side)
        {
            int n = design.gridSize, cells = n + 2;
            int left = (int)Math.Round(cx - side / 2f), top = (int)Math.Round(cy - side / 2f);
            for (int y = 0; y < side; y++)
                for (int x = 0; x < side; x++)
                {
                    int r = y * cells / side, c = x * cells / side;
                    bool light = r > 0 && c > 0 && r < cells - 1 && c < cells - 1 && design.data[(r - 1) * n + c - 1];
                    int px = Width - 1 - (left + x), py = Height - 1 - (top + y);
                    if (px < 0 || py < 0 || px >= Width || py >= Height) continue;
                    int o = (py * Width + px) * 3;
                    rgb[o] = rgb[o + 1] = rgb[o + 2] = light ? (byte)255 : (byte)0;
                }
        }
    }
}
