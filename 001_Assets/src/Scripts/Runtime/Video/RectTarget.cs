/*
 * Places a box by setting its RectTransform's anchored position and size delta, and writes the
 * name into the label when one is assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.zalbevia.f09.videocode
{
    /// <summary>
    /// 视频画面上的识别框
    /// </summary>
    public class RectTarget : MonoBehaviour
    {
        [SerializeField]
        private Text m_NameText;

        public void UpdatePositionAndSize(string rectName, Vector2 position, Vector2 size)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.anchoredPosition = position;
            rectTransform.sizeDelta = size;
            if (m_NameText != null)
            {
                m_NameText.text = rectName;
            }
        }
    }
}
