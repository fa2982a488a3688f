/*
 * Moves the marker by setting its RectTransform's anchored position; its size is left unchanged.
 */
using UnityEngine;

namespace com.zalbevia.f09.videocode
{
    /// <summary>
    /// 视频画面上的识别点
    /// </summary>
    public class PointTarget : MonoBehaviour
    {
        public void UpdatePositionAndSize(Vector2 position)
        {
            GetComponent<RectTransform>().anchoredPosition = position;
        }
    }
}
