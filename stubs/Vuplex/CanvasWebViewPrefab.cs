// Stand-in for Vuplex 3D WebView's prefabs (Vuplex.WebView.BaseWebViewPrefab, CanvasWebViewPrefab): a UI
// object whose child "CanvasWebViewPrefabView" holds the RawImage a web page would be drawn into. It creates
// its web view in Start and then completes WaitUntilInitialized; nothing is drawn.
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Vuplex.WebView
{
    public abstract class BaseWebViewPrefab : MonoBehaviour
    {
        private readonly TaskCompletionSource<bool> m_Initialized = new TaskCompletionSource<bool>();
        private StandaloneWebView m_WebView;

        public IWebView WebView => m_WebView;
        public float Resolution { get; set; } = 1f;
        public DragMode DragMode { get; set; }
        public bool KeyboardEnabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public Task WaitUntilInitialized() => m_Initialized.Task;

        public void Destroy()
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        private void Start()
        {
            if (m_WebView != null) return;
            m_WebView = new StandaloneWebView();
            m_Initialized.TrySetResult(true);
        }

        private void OnDestroy()
        {
            m_WebView?.Dispose();
        }
    }

    public class CanvasWebViewPrefab : BaseWebViewPrefab
    {
        public bool Native2DModeEnabled { get; set; }
        public bool NativeOnScreenKeyboardEnabled { get; set; }

        public static CanvasWebViewPrefab Instantiate()
        {
            var root = new GameObject("CanvasWebViewPrefab", typeof(RectTransform));
            var view = new GameObject("CanvasWebViewPrefabView", typeof(RectTransform));
            view.transform.SetParent(root.transform, false);
            view.AddComponent<RawImage>();
            return root.AddComponent<CanvasWebViewPrefab>();
        }
    }
}
