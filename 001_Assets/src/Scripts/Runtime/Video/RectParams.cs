/*
 * Named rectangle with a Vector2 position and integer width and height.
 */
using UnityEngine;

namespace com.zalbevia.f09.videocode
{
    public struct RectParams
    {
        public string rect_name;
        public Vector2 position;
        public int width;
        public int height;
    }
}
