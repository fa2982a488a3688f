// Stand-in for Unity's immediate-mode GUI (GUI, GUISkin, GUIStyle), ColorUtility and Display. Nothing is drawn.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        /// <summary>
        /// Draws and records nothing and may be called from anywhere; Unity draws the label and is
        /// meant to be called from OnGUI.
        /// </summary>
        public static void Label(Rect position, string text) { }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Gives the current Screen size; Unity's systemWidth and systemHeight report the display's
        /// native resolution, which can differ from the game window.
        /// </summary>
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
    }

    public static class ColorUtility
    {
        static readonly (string name, Color c)[] s_Names =
        {
            ("red", Color.red), ("cyan", Color.cyan), ("blue", Color.blue), ("darkblue", new Color(0, 0, 160 / 255f)),
            ("lightblue", new Color(173 / 255f, 216 / 255f, 230 / 255f)), ("purple", new Color(128 / 255f, 0, 128 / 255f)),
            ("yellow", new Color(1, 1, 0)), ("lime", Color.green), ("fuchsia", Color.magenta), ("white", Color.white),
            ("silver", new Color(192 / 255f, 192 / 255f, 192 / 255f)), ("grey", new Color(128 / 255f, 128 / 255f, 128 / 255f)),
            ("gray", new Color(128 / 255f, 128 / 255f, 128 / 255f)), ("black", Color.black), ("orange", new Color(1, 165 / 255f, 0)),
            ("brown", new Color(165 / 255f, 42 / 255f, 42 / 255f)), ("maroon", new Color(128 / 255f, 0, 0)),
            ("green", new Color(0, 128 / 255f, 0)), ("olive", new Color(128 / 255f, 128 / 255f, 0)), ("navy", new Color(0, 0, 128 / 255f)),
            ("teal", new Color(0, 128 / 255f, 128 / 255f)), ("aqua", Color.cyan), ("magenta", Color.magenta),
        };

        public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
        public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}"; }

        // "#RGB", "#RRGGBB", "#RGBA", "#RRGGBBAA" or a colour name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                foreach (var (n, c) in s_Names) if (string.Equals(n, htmlString, StringComparison.OrdinalIgnoreCase)) { color = c; return true; }
                return false;
            }
            var h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4) { var e = ""; foreach (var ch in h) e += new string(ch, 2); h = e; }
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
