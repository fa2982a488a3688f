// Stand-in for Unity's UnityEngine.UI.Text: the text and its settings, laid out on demand by the TextGenerator stand-in.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        static Font s_DefaultFont;
        [SerializeField] Font m_Font;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        protected bool m_DisableFontTextureRebuiltCallback;
        TextGenerator m_TextCache;

        // A Text loaded from a prefab always carries a font; a blank built-in one stands for it.
        public Font font
        {
            get => m_Font ??= (s_DefaultFont ??= new Font("Arial"));
            set { if (m_Font == value) return; m_Font = value; SetMaterialDirty(); }
        }

        public virtual string text
        {
            get => m_Text;
            // Unity's setter also marks the vertices and layout dirty so the text redraws; this
            // stub only stores the string.
            set => m_Text = string.IsNullOrEmpty(value) ? string.Empty : value;
        }

        /// <summary>
        /// In Unity these setters also mark the graphic dirty; here they only store the value.
        /// </summary>
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public bool resizeTextForBestFit { get => m_BestFit; set => m_BestFit = value; }
        public int resizeTextMinSize { get => m_MinSize; set => m_MinSize = value; }
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }

        public TextGenerator cachedTextGenerator => m_TextCache ??= new TextGenerator();

        public float pixelsPerUnit { get { var c = canvas; return c != null && c.scaleFactor > 0f ? c.scaleFactor : 1f; } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            generationExtents = extents, font = font, fontSize = m_FontSize, fontStyle = m_FontStyle, lineSpacing = m_LineSpacing,
            richText = m_RichText, textAnchor = m_Alignment, color = color, horizontalOverflow = m_HorizontalOverflow,
            verticalOverflow = m_VerticalOverflow, resizeTextForBestFit = m_BestFit, resizeTextMinSize = m_MinSize,
            resizeTextMaxSize = m_MaxSize, scaleFactor = pixelsPerUnit, pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f)
        };
    }
}
