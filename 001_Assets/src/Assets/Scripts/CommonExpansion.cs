/*
 * Static helpers for common Unity chores: comparing byte arrays, replacing event listeners,
 * setting UI text and colour, mapping a pointer into a rect, and loading a web image into a
 * RawImage. The helpers share no state. Each call stands alone.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CCommon
{
    /// <summary>
    /// 通用扩展方法
    /// </summary>
    public static class CommonExpansion
    {
        /// <summary> 两个字节数组内容是否相同 </summary>
        public static bool IsEquals(byte[] a, byte[] b)
        {
            // Same reference, including both null, is equal. After that a single null or a length
            // mismatch is unequal before any byte is compared.
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }

        /// <summary> 只监听这一个回调(先移除已有的回调) </summary>
        public static void ListenTo(this UnityEvent unityEvent, UnityAction action)
        {
            // RemoveAllListeners drops only listeners added in code. Listeners set in the
            // Inspector still fire alongside the new one.
            unityEvent.RemoveAllListeners();
            unityEvent.AddListener(action);
        }

        /// <summary> 只监听这一个回调(先移除已有的回调) </summary>
        public static void ListenTo<T>(this UnityEvent<T> unityEvent, UnityAction<T> action)
        {
            unityEvent.RemoveAllListeners();
            unityEvent.AddListener(action);
        }

        /// <summary> 设置文本内容 </summary>
        public static void SetText<T>(this Text text, T value)
        {
            // A null Text is skipped quietly. A null value sets the text to null.
            if (text != null) text.text = value?.ToString();
        }

        /// <summary> 设置文本内容 </summary>
        public static void SetText(Text text, object value)
        {
            if (text != null) text.text = value?.ToString();
        }

        /// <summary> 设置图片颜色,小于0的分量保持不变 </summary>
        public static void SetColor(this Image image, float r, float g, float b, float a)
        {
            Color color = image.color;
            // A negative argument means keep the current value: SetColor(-1, -1, -1, 0.5f) changes
            // only alpha.
            if (r >= 0f) color.r = r;
            if (g >= 0f) color.g = g;
            if (b >= 0f) color.b = b;
            if (a >= 0f) color.a = a;
            image.color = color;
        }

        /// <summary> 指针在矩形内的本地坐标 </summary>
        public static Vector3 GetMouseRectPostion(this PointerEventData data, RectTransform rectTransform)
        {
            // Uses the camera that pressed the pointer. The Vector2 result becomes a Vector3 with
            // z = 0.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, data.position, data.pressEventCamera, out Vector2 localPoint);
            return localPoint;
        }

        /// <summary> 异步加载图片到RawImage </summary>
        public static void LoadTextureAsyn(RawImage image, string url)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
            request.SendWebRequest().completed += operation =>
            {
                // The image is checked again here because it may have been destroyed while
                // downloading. The request is disposed on both paths.
                if (request.result == UnityWebRequest.Result.Success && image != null)
                    image.texture = DownloadHandlerTexture.GetContent(request);
                else
                    Debug.LogError($"加载图片失败:{url},{request.error}");
                request.Dispose();
            };
        }
    }
}
