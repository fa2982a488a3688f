/*
 * Adds an underline below every non-empty line of a Text as extra mesh triangles. It keeps the '*'
 * glyph in the font texture, requesting it on Awake, on each Update and whenever the Text's
 * material is marked dirty. ModifyMesh reads the generator's character and line data and rebuilds
 * the mesh as a triangle stream with one rectangle added per line. Each rectangle samples the
 * center of the '*' glyph's UVs and takes the Text color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    [RequireComponent(typeof(Text))]
    [DisallowMultipleComponent]

    public class UnderlineHelper : BaseMeshEffect
    {
        [SerializeField]
        [Range(0, 10)]
        [Tooltip("下划线宽度")]
        private float m_LineHeight = 3;

        /// <summary>
        /// 下划线正方形顶点对象
        /// </summary>
        private readonly UIVertex[] m_UnderlineUIVertexs = new UIVertex[6];

        private Text m_Text;
        /// <summary>
        /// Text组件中相关文本生成信息
        /// </summary>
        private UICharInfo[] m_Characters;
        private UILineInfo[] m_Lines;

        /// <summary>
        /// Text组件的字符列表
        /// </summary>
        private char[] m_TextChars;
        /// <summary>
        /// Mesh列表
        /// </summary>
        private List<UIVertex> m_Stream;

        /// <summary>
        /// 可见字符数量
        /// </summary>
        private int m_CharacterCountVisible;

        protected override void Awake()
        {
            base.Awake();

            if (m_Text == null)
            {
                m_Text = GetComponent<Text>();
            }

            OnFontMaterialChanged();
            m_Text.RegisterDirtyMaterialCallback(OnFontMaterialChanged);
        }
        private void Update()
        {
            if (m_Text == null)
            {
                m_Text = GetComponent<Text>();
            }

            OnFontMaterialChanged();
        }

        protected override void OnDestroy()
        {
            m_Text.UnregisterDirtyMaterialCallback(OnFontMaterialChanged);
        }

        /// <summary>
        /// Requesting '*' at the Text's size and style puts the glyph into the dynamic font
        /// texture, so GetCharacterInfo can find its UVs later.
        /// </summary>
        private void OnFontMaterialChanged()
        {
            m_Text.font.RequestCharactersInTexture("*", m_Text.fontSize, m_Text.fontStyle);
        }

        public override void ModifyMesh(VertexHelper vertexHelper)
        {
            if (!IsActive())
            {
                return;
            }

            if (m_Text == null || string.IsNullOrEmpty(m_Text.text))
            {
                Debug.LogError("当Text为空时或text内是空字符串则不处理");
                return;
            }

            //当宽或高足够小则不处理,方式被原mesh顶点挤压
            if (m_Text.rectTransform.rect.size.x <= 0 || m_Text.rectTransform.rect.size.y <= 0)
            {
                Debug.LogError("当宽或高足够小则不处理!");
                return;
            }

            m_Characters = m_Text.cachedTextGenerator.GetCharactersArray();
            m_Lines = m_Text.cachedTextGenerator.GetLinesArray();
            m_TextChars = m_Text.text.ToCharArray();
            m_CharacterCountVisible = m_Text.cachedTextGenerator.characterCountVisible;

            //顶点转为列表
            m_Stream = new List<UIVertex>();
            // The incoming mesh is taken as a triangle stream and the helper is cleared. The
            // text's own triangles and the underlines are then added back in a single call.
            vertexHelper.GetUIVertexStream(m_Stream);
            vertexHelper.Clear();

            DrawAllLinesLine();

            vertexHelper.AddUIVertexTriangleStream(m_Stream);
        }
        /// <summary>
        /// 多行文本绘制
        /// </summary>
        private void DrawAllLinesLine()
        {
            //得到'*'在纹理中的UV坐标
            Vector2 uv = GetUnderlineCharUV();

            for (int i = 0; i < m_Lines.Length; ++i)
            {
                UILineInfo lineInfo = m_Lines[i];

                int startIndex = lineInfo.startCharIdx;
                int endIndex;

                // A line ends one character before the next line starts. Equal start indices mean
                // an empty line, which gets no underline.
                if (i + 1 < m_Lines.Length)
                {
                    int nextLineStartIndex = m_Lines[i + 1].startCharIdx;

                    //当nextLineStartIndex==startIndex为空行则不绘制下划线
                    if (nextLineStartIndex == m_Lines[i].startCharIdx)
                    {
                        continue;
                    }

                    endIndex = nextLineStartIndex - 1;
                }
                else
                {
                    //处理末尾的空行    
                    int actualTextLen = m_Text.text.Length;//实际字符串文本长度
                    // Example with "ab\ncd" (length 5, lines starting at 0 and 3). The first line
                    // ends at index 2, the '\n', which AddUnderlineVertTriangle steps back to 1.
                    // For the last line, a visible count of 5 equals the length and gives end
                    // index 4, the 'd'.
                    endIndex = m_CharacterCountVisible;//可见文本长度，可见文本长度小于实际字符文本长度则处于末尾的空行
                    if (m_CharacterCountVisible == actualTextLen)
                    {
                        endIndex--;
                    }
                }

                //获得当前行的下划线基线位置
                float lineBottomY = GetLineBottomY(i);
                AddUnderlineVertTriangle(startIndex, endIndex, lineBottomY, uv);
            }
        }
        private Vector2 GetUnderlineCharUV()
        {
            if (m_Text.font.GetCharacterInfo('*', out CharacterInfo charInfo, m_Text.fontSize, m_Text.fontStyle))
            {
                // Averaging the four corner UVs gives the glyph's center. If the lookup fails, the
                // texture's (0,0) is used instead.
                return (charInfo.uvBottomLeft + charInfo.uvBottomRight + charInfo.uvTopLeft + charInfo.uvTopRight) * 0.25f;
            }
            Debug.LogWarning("GetCharacterInfo failed");
            return Vector2.zero;
        }
        /// <summary>
        /// 获取行底部Y坐标
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <returns></returns>
        private float GetLineBottomY(int lineIndex)
        {
            UILineInfo lineInfo = m_Lines[lineIndex];
            // topY minus height is the line's bottom in generator pixels. Dividing by
            // pixelsPerUnit converts it to the same local units as the mesh vertices.
            return (lineInfo.topY - lineInfo.height) / m_Text.pixelsPerUnit;
        }
        /// <summary>
        /// 获取光标位置
        /// </summary>
        /// <param name="charIndex"></param>
        /// <returns></returns>
        private Vector2 GetCharCursorPos(int charIndex)
        {
            return m_Characters[charIndex].cursorPos / m_Text.pixelsPerUnit;
        }

        private void AddUnderlineVertTriangle(int startIndex, int endIndex, float bottomY, Vector2 uv0)
        {
            if (m_TextChars == null || m_TextChars.Length == 0 || endIndex < 0 || endIndex >= m_TextChars.Length)
            {
                return;
            }

            //以换行结尾【少加一个字符】
            if (m_TextChars[endIndex] == '\n')
            {
                endIndex--;
            }
            if (endIndex < startIndex)
            {
                return;
            }

            //起始顶部坐标
            Vector3 start = new Vector3(GetCharCursorPos(startIndex).x, bottomY, 0);
            Vector3 startBottomV3 = new Vector3(start.x, start.y - m_LineHeight, 0);

            //末尾顶部坐标
            Vector3 end = new Vector3(GetCharCursorPos(endIndex).x + (m_Characters[endIndex].charWidth / m_Text.pixelsPerUnit), startBottomV3.y, 0);
            Vector3 endBottomV3 = new Vector3(end.x, start.y, 0);

            //构建底部6个vertex（绘制一条线段需要两个三角形，那么一个线段需要6个顶点）
            UIVertex vert = UIVertex.simpleVert;
            vert.color = m_Text.color;
            vert.uv0 = uv0;

            //1    3
            vert.position = start;
            m_UnderlineUIVertexs[0] = vert;
            m_UnderlineUIVertexs[3] = vert;
            //0
            vert.position = startBottomV3;
            m_UnderlineUIVertexs[5] = vert;
            //2    4
            vert.position = end;
            m_UnderlineUIVertexs[2] = vert;
            m_UnderlineUIVertexs[4] = vert;
            //5
            vert.position = endBottomV3;
            m_UnderlineUIVertexs[1] = vert;

            m_Stream.AddRange(m_UnderlineUIVertexs);
        }
    }
}
