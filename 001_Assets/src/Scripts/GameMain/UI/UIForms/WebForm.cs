/*
 * Base form that hosts a Vuplex canvas web view showing a local HTML programming page. OnOpen
 * builds a stretched parent object for the view and listens for loading progress; subclasses then
 * create the view under that parent and load FileUrl, whose page depends on m_ProgrammingMode.
 * HideWebForm and OpenVideoForm record the requested display state, and UpdateWebViewRectTransform
 * turns them into the view's right and top insets. OnClose destroys the web views and their parent
 * and shuts down GameEntry.WebView.
 */
using System;
using UnityEngine;
using Vuplex.WebView;

namespace GameMain
{
    public class WebForm : UGuiForm
    {
        /// <summary>
        /// 网页界面偏移缩放值(屏幕安全区值)
        /// </summary>
        private float ShrinkValue
        {
            get
            {
                // Converts the safe area's left inset from screen pixels into canvas units; an 88
                // px inset at canvas scale 0.5 gives 176.
                Rect safeArea = Screen.safeArea;
                Vector3 cachedCanvasScale = m_CachedCanvas.transform.localScale;
                return safeArea.x / cachedCanvasScale.x;
            }
        }

        /// <summary>
        /// 网页界面默认偏移Max值
        /// </summary>
        protected Vector2 DefaultOffsetMax
        {
            get
            {
                // Negative offsetMax pulls the right and top edges inward: Team spans the full
                // width, Level leaves 1112 units on the right, and other modes leave 370, plus the
                // safe area inset when not on a Windows player, e.g. -370 - 176 = -546.
                switch (m_ProgrammingMode)
                {
                    case ProgrammingMode.Team:
                        return new Vector2(0, -70);
                    case ProgrammingMode.Level:
                        return new Vector2(-1112f, -70f);
                    default:
                        // 这个偏移值是根据单机指尖编程界面的预制体设置的
                        return Application.platform == RuntimePlatform.WindowsPlayer ? new Vector2(-370f, -70f) : new Vector2(-370f - ShrinkValue, -70f);
                }
            }
        }

        /// <summary>
        /// 网页界面的一半屏幕Max值
        /// </summary>
        protected Vector2 HalfScreenOffsetMax
        {
            get
            {
                // Applied while the video form sits beside a visible page; only the default case
                // differs from DefaultOffsetMax, widening the right gap to 850 units.
                switch (m_ProgrammingMode)
                {
                    case ProgrammingMode.Team:
                        return new Vector2(0, -70);
                    case ProgrammingMode.Level:
                        return new Vector2(-1112f, -70f);
                    default:
                        // 这个偏移值是根据单机指尖编程界面的预制体设置的
                        return Application.platform == RuntimePlatform.WindowsPlayer ? new Vector2(-850f, -70f) : new Vector2(-850f - ShrinkValue, -70f);
                }
            }
        }

        /// <summary>
        /// 本地URL路径
        /// </summary>
        protected string FileUrl
        {
            get
            {
                // Every page loads from StreamingAssets through a file URL, and an unlisted mode
                // falls back to the Single page.
                switch (m_ProgrammingMode)
                {
                    // 点击闯关模式按钮
                    case ProgrammingMode.Level:
                        return "file://" + Application.streamingAssetsPath + "/CustomFolder/Level/index.html";
                    // 点击多机指令编程按钮
                    case ProgrammingMode.Team:
                        return "file://" + Application.streamingAssetsPath + "/CustomFolder/Team/index.html";
                    // 点击单机指令编程按钮
                    case ProgrammingMode.Single:
                        return "file://" + Application.streamingAssetsPath + "/CustomFolder/Single/index.html";
                    // 无指令编程界面
                    default:
                        return "file://" + Application.streamingAssetsPath + "/CustomFolder/Single/index.html";
                }
            }
        }

        /// <summary>
        /// Set through DisableOrEnableWebForm; VideoForm reads it to remember the page's state
        /// before full screen.
        /// </summary>
        public Boolean HideWebForm { get; protected set; } = false;
        protected Boolean OpenVideoForm { get; set; } = false;
        /// <summary>
        /// Subclasses set it from userData after the base OnOpen and reset it to Single on close.
        /// </summary>
        protected ProgrammingMode m_ProgrammingMode = ProgrammingMode.Single;
        protected CanvasWebViewPrefab m_CanvasWebViewPrefab = null;                  // 画布WebView组件
        protected GameObject m_Parent;                                               // WebViewPrefab父物体

        /// <summary>
        /// WebFormIOS recomputes this on every show or hide; otherwise it stays 1.
        /// </summary>
        public float WebPageScale { get; protected set; } = 1f;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            GameEntry.Event.Subscribe(LoadingProgressEventArgs.EventId, OnLoadingProgress);
            // Both flags are reset so a reopened form starts with the page shown and no video
            // beside it; the parent has to exist before subclasses create the view.
            HideWebForm = OpenVideoForm = false;
            CreateCanvasWebViewPrefabParent();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(LoadingProgressEventArgs.EventId, OnLoadingProgress);
            HideWebForm = OpenVideoForm = false;
            // An async void method, so OnClose does not wait for it, and WebView.Shutdown below
            // may run before the steps after its first await.
            ClearWebViewDataAtRuntime();
            GameEntry.WebView.Shutdown();
        }

        /// <summary>
        /// 监听关闭回调
        /// </summary>
        private void OnLoadingProgress(object sender, GameFramework.Event.GameEventArgs e)
        {
            // Only the three programming adapters count; any such event shows the page with
            // openVideoForm false, so the default insets apply.
            Type adapterType = sender.GetType();
            // 加载页面完成,关闭加载界面
            if (adapterType == typeof(LevelGameProgrammingAdapter) ||
                adapterType == typeof(SingleGameProgrammingAdapter) ||
                adapterType == typeof(TeamGameProgrammingAdapter))
            {
                Debug.Log(string.Format("关闭加载界面,显示网页界面! {0:HH:mm:ss:fff}", DateTime.Now));
                DisableOrEnableWebForm(false, false);
            }
        }

        private void CreateCanvasWebViewPrefabParent()
        {
            m_Parent = new GameObject("CanvasWebViewPrefabParent");
            RectTransform webViewParentRect = m_Parent.AddComponent<RectTransform>();

            // Falls back to the form's own transform when there is no safe area panel, then
            // stretches to fill it with zero offsets.
            RectTransform rectTransform = m_SafeAreaPanel == null ? CachedTransform as RectTransform : m_SafeAreaPanel;
            webViewParentRect.SetParent(rectTransform);
            webViewParentRect.anchorMin = Vector2.zero;
            webViewParentRect.anchorMax = Vector2.one;
            webViewParentRect.offsetMin = Vector2.zero;
            webViewParentRect.offsetMax = Vector2.zero;
            webViewParentRect.localScale = Vector3.one;
        }

        private async void ClearWebViewDataAtRuntime()
        {
            // The fields are cleared before any await, so nothing else reaches the view while it
            // is being torn down.
            GameObject parent = m_Parent;
            m_Parent = null;
            m_CanvasWebViewPrefab = null;
            // 释放WebView资源
            foreach (var webViewPreb in FindObjectsOfType<BaseWebViewPrefab>())
            {
                webViewPreb.Destroy();
            }
            // Outside WebSocket mode, the browser process is ended and all stored web data cleared
            // before the parent is destroyed.
            if (!GameEntry.WebView.UseWebSocket)
            {
                await StandaloneWebView.TerminateBrowserProcess();
                Web.ClearAllData();
            }

            // Unity's overloaded bool check skips a parent that is already destroyed.
            if (parent)
            {
                Destroy(parent);
            }
        }

        /// <summary>
        /// 禁用或启用单机指尖编程的网页界面
        /// </summary>
        public virtual void DisableOrEnableWebForm(bool hideWebForm, bool openVideoForm)
        {
            // Only records the state; the subclasses apply it to the view.
            HideWebForm = hideWebForm;
            OpenVideoForm = openVideoForm;
        }

        protected void UpdateWebViewRectTransform()
        {
            // Reached from the subclass show and hide methods; before LoadUrl creates the view
            // there is nothing to lay out.
            if (m_CanvasWebViewPrefab == null)
            {
                Debug.LogError(string.Format("更新网页的显示区域时，m_CanvasWebViewPrefab为空值! {0:HH:mm:ss:fff}", DateTime.Now));
                return;
            }

            RectTransform webviewRt = m_CanvasWebViewPrefab.transform as RectTransform;
            webviewRt.anchorMin = Vector2.zero;
            webviewRt.anchorMax = Vector2.one;
            webviewRt.offsetMin = Vector2.zero;
            // Half-screen insets apply only while the page is shown and the video form is open;
            // any other combination gets the default insets.
            webviewRt.offsetMax = !HideWebForm && OpenVideoForm ? HalfScreenOffsetMax : DefaultOffsetMax;
            webviewRt.localScale = Vector3.one;
        }
    }
}
