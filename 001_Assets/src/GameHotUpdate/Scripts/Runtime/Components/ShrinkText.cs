using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 使字体在控件区域来显示
    /// </summary>
    public class ShrinkText : Text
    {
        /// <summary>
        /// Reused for every glyph; it holds the four vertices of one quad.
        /// </summary>
        private readonly UIVertex[] m_TempVerts = new UIVertex[4];

        public int VisibleLines { get; private set; }

        /// <summary>
        /// Sets the fit settings to best match the current settings.
        /// </summary>
        private void UseFitSettings()
        {
            // Get the generation settings we need to know to generate.
            var generationSettings = GetGenerationSettings(rectTransform.rect.size);
            // Best fit is turned off in the settings so that each tried size is used exactly; the
            // loop below does the fitting itself.
            generationSettings.resizeTextForBestFit = false;

            // If we are not trying to do a dynamic size fit then completely skip the changing of font sizes.
            if (!resizeTextForBestFit)
            {
                cachedTextGenerator.Populate(text, generationSettings);
                return;
            }

            // Set minimum size.
            int minSize = resizeTextMinSize;
            int charCount = text.Length;
            // Loop backwards through font sizes. Note: This already knew from the fit settings that we wanted to try and dynamically display this text.

            for (int size = resizeTextMaxSize; size >= minSize; --size)
            {
                // Set the font to use 
                generationSettings.fontSize = size;

                // Populate the formatter and grab the below values;
                cachedTextGenerator.Populate(text, generationSettings);
                // A visible count equal to text.Length means every character fit at this size.
                var characterCount = cachedTextGenerator.characterCountVisible;

                // if we have a valid population AND we fit into the alotted area then we are done. 
                // Since we are decrementing on size, the first one that fits ends up being the best fit we are going to get!
                if (characterCount == charCount)
                {
                    break;
                }

                if (size == minSize)
                {
                    // This ends up hitting if the for loop is not hit causing the cachedTextGenerator to be populated!
                    generationSettings.fontSize = size;
                    cachedTextGenerator.Populate(text, generationSettings);
                }
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            //字体为空不要生成mesh
            if (null == font)
            {
                return;
            }
            // We don't care if we the font Texture changes while we are doing our Update.
            m_DisableFontTextureRebuiltCallback = true;

            UseFitSettings();

            // Apply the offset to the vertices
            IList<UIVertex> verts = cachedTextGenerator.verts;
            // Generator positions are in pixels; multiplying by 1/pixelsPerUnit gives local units.
            float unitsPerPixel = 1 / pixelsPerUnit;
            int vertCount = verts.Count;

            // We have no verts to process just return
            if (vertCount <= 0)
            {
                toFill.Clear();
                return;
            }

            // The offset that snaps the first vertex to the pixel grid is applied to every vertex,
            // so the whole text shifts as one.
            Vector2 roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
            roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;
            toFill.Clear();
            if (roundingOffset != Vector2.zero)
            {
                for (int i = 0; i < vertCount; ++i)
                {
                    // i & 3 is i mod 4. The generator emits four vertices per glyph, and a quad is
                    // added when the fourth one arrives.
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    m_TempVerts[tempVertsIndex].position.x += roundingOffset.x;
                    m_TempVerts[tempVertsIndex].position.y += roundingOffset.y;
                    if (tempVertsIndex == 3)
                    {
                        toFill.AddUIVertexQuad(m_TempVerts);
                    }
                }
            }
            else
            {
                for (int i = 0; i < vertCount; ++i)
                {
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    if (tempVertsIndex == 3)
                    {
                        toFill.AddUIVertexQuad(m_TempVerts);
                    }
                }
            }
            // Rebuild callbacks are turned back on only after the mesh has been fully built.
            m_DisableFontTextureRebuiltCallback = false;

            // Only updated when a mesh is built; the early return for a null font leaves the old
            // value.
            VisibleLines = cachedTextGenerator.lineCount;
        }
    }
}
