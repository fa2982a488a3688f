/*
 * Holds one tracked region as a Unity Rect, which gives its position and size.
 */
using UnityEngine;

namespace com.zalbevia.f09.ai
{
    public struct DetectTrackData
    {
        public Rect rect;
    }
}
