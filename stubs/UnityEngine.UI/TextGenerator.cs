// Stand-in for Unity's text layout types: TextGenerator, TextGenerationSettings, Font, CharacterInfo, UIVertex, UICharInfo, UILineInfo and the text enums.
// Glyphs are not rasterised: each character gets an estimated advance (half the font size for narrow scripts, the full size for wide ones).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    public class Font : Object
    {
        readonly HashSet<(char, int, FontStyle)> m_Requested = new HashSet<(char, int, FontStyle)>();
        const int k_FontSize = 16;
        public Font(string name) { this.name = name; }

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (characters == null) return;
            foreach (var ch in characters) m_Requested.Add((ch, size, style));
        }

        // True for characters requested before, as with a dynamic font's texture.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = default;
            if (!m_Requested.Contains((ch, size, style))) return false;
            int px = size > 0 ? size : k_FontSize;
            int adv = Mathf.RoundToInt(TextGenerator.Advance(ch, px));
            info = new CharacterInfo { advance = adv };
            return true;
        }
    }

    public struct CharacterInfo
    {
        public int advance;
        public Vector2 uvBottomLeft, uvBottomRight, uvTopRight, uvTopLeft;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero
        };
    }

    public struct UICharInfo { public Vector2 cursorPos; public float charWidth; }
    public struct UILineInfo { public int startCharIdx; public int height; public float topY; }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    // Lays text out in lines (newlines, word wrap within the extents, truncation), giving character and line positions and glyph quads.
    public sealed class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<UICharInfo> m_Chars = new List<UICharInfo>();
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();

        public int characterCountVisible { get; private set; }
        public int lineCount => m_Lines.Count;
        public IList<UIVertex> verts => m_Verts;

        public UICharInfo[] GetCharactersArray() => m_Chars.ToArray();
        public UILineInfo[] GetLinesArray() => m_Lines.ToArray();

        internal static float Advance(char c, float size)
        {
            if (c == '\n' || c == '\r') return 0f;
            if (c == ' ') return size * 0.28f;
            if (c >= 0x1100 && (c <= 0x115F || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6)))
                return size;
            return size * 0.55f;
        }

        // Characters of rich text tags take no room.
        static bool[] TagMask(string s, bool rich)
        {
            var mask = new bool[s.Length];
            if (!rich) return mask;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '<') continue;
                int end = s.IndexOf('>', i);
                if (end < 0) break;
                var tag = s.Substring(i + 1, end - i - 1).TrimStart('/');
                // A quad tag is masked to zero width here, whereas Unity reserves room for the
                // image it stands for.
                if (tag.StartsWith("b") || tag.StartsWith("i") || tag.StartsWith("color") || tag.StartsWith("size") || tag.StartsWith("material") || tag.StartsWith("quad"))
                { for (int k = i; k <= end; k++) mask[k] = true; i = end; }
            }
            return mask;
        }

        /// <summary>
        /// The font and fontStyle in the settings are never read; widths come from Advance. Unlike
        /// Unity's Populate, which can report failure, this one returns true for any input, null
        /// included.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            str ??= string.Empty;
            int size = settings.fontSize;
            if (settings.resizeTextForBestFit)
                for (size = settings.resizeTextMaxSize; size > settings.resizeTextMinSize; size--)
                    if (Layout(str, settings, size) == str.Length) break;
            Layout(str, settings, size);
            return true;
        }

        int Layout(string str, TextGenerationSettings s, int size)
        {
            m_Verts.Clear(); m_Chars.Clear(); m_Lines.Clear();
            float scale = s.scaleFactor > 0f ? s.scaleFactor : 1f;
            float px = size * scale;
            // Line height is estimated as 1.15 times the scaled size times the spacing, not read
            // from any font metrics as Unity does.
            float lineHeight = px * 1.15f * (s.lineSpacing == 0f ? 1f : s.lineSpacing);
            var ext = s.generationExtents * scale;
            bool wrap = s.horizontalOverflow == HorizontalWrapMode.Wrap && ext.x > 0f;
            var mask = TagMask(str, s.richText);

            // Break into lines: [start, end) index ranges.
            var ranges = new List<(int start, int end)>();
            int lineStart = 0, lastSpace = -1; float w = 0f;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '\n') { ranges.Add((lineStart, i + 1)); lineStart = i + 1; w = 0f; lastSpace = -1; continue; }
                float a = mask[i] ? 0f : Advance(c, px);
                if (wrap && w + a > ext.x && i > lineStart)
                {
                    int brk = lastSpace >= lineStart ? lastSpace + 1 : i;
                    ranges.Add((lineStart, brk));
                    lineStart = brk; lastSpace = -1; w = 0f;
                    for (int k = brk; k < i; k++) w += mask[k] ? 0f : Advance(str[k], px);
                }
                if (c == ' ') lastSpace = i;
                w += a;
            }
            ranges.Add((lineStart, str.Length));

            float pivotX = ext.x * s.pivot.x, pivotY = ext.y * s.pivot.y;
            int anchor = (int)s.textAnchor;
            float totalH = ranges.Count * lineHeight;
            float top = anchor / 3 == 0 ? ext.y : anchor / 3 == 1 ? (ext.y + totalH) / 2f : totalH;
            bool truncate = s.verticalOverflow == VerticalWrapMode.Truncate && ext.y > 0f;
            int visible = 0;
            for (int li = 0; li < ranges.Count; li++)
            {
                var (st, en) = ranges[li];
                float topY = top - li * lineHeight - pivotY;
                bool shown = !truncate || (li + 1) * lineHeight <= ext.y + 0.01f;
                float lw = 0f;
                for (int i = st; i < en; i++) lw += mask[i] ? 0f : Advance(str[i], px);
                float x = (anchor % 3 == 0 ? 0f : anchor % 3 == 1 ? (ext.x - lw) / 2f : ext.x - lw) - pivotX;
                m_Lines.Add(new UILineInfo { startCharIdx = st, height = Mathf.RoundToInt(lineHeight), topY = topY });
                for (int i = st; i < en; i++)
                {
                    float a = mask[i] ? 0f : Advance(str[i], px);
                    m_Chars.Add(new UICharInfo { cursorPos = new Vector2(x, topY), charWidth = a });
                    if (shown)
                    {
                        visible++;
                        if (a > 0f && !char.IsWhiteSpace(str[i])) AddQuad(x, topY - lineHeight, a, px, s.color);
                    }
                    x += a;
                }
            }
            characterCountVisible = visible;
            return visible;
        }

        /// <summary>
        /// Each glyph quad gets the whole 0-to-1 UV square instead of the glyph's place in a font
        /// texture, with vertices added top-left, top-right, bottom-right, bottom-left.
        /// </summary>
        void AddQuad(float x, float y, float w, float h, Color c)
        {
            var v = UIVertex.simpleVert; v.color = c;
            v.position = new Vector3(x, y + h); v.uv0 = new Vector2(0, 1); m_Verts.Add(v);
            v.position = new Vector3(x + w, y + h); v.uv0 = new Vector2(1, 1); m_Verts.Add(v);
            v.position = new Vector3(x + w, y); v.uv0 = new Vector2(1, 0); m_Verts.Add(v);
            v.position = new Vector3(x, y); v.uv0 = new Vector2(0, 0); m_Verts.Add(v);
        }
    }
}
