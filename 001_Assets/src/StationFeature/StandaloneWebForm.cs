/*
 * Hosts a full-screen embedded browser. Each time the form opens, it reads a ProgrammingMode from
 * userData and builds a new Canvas web view. It then waits for that view to initialise and
 * registers it with GameEntry.WebView. The form is hidden, FileUrl is loaded, and after a
 * one-second pause a flag lets OnUpdate start resizing the view every frame.
 * DisableOrEnableWebForm shows or hides the view and its raw images together, so a hidden page
 * neither draws nor takes pointer input.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Vuplex.WebView;

namespace GameMain
{
    public class StandaloneWebForm : WebForm
    {

        /// <summary>
        /// Set only at the end of LoadUrl, after its one-second delay. It is cleared on open and on
        /// close, so per-frame rect updates never run against a view that is still loading.
        /// </summary>
        private bool m_WebViewInitialized;
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            //解析打开界面参数
            m_ProgrammingMode = userData == null ? ProgrammingMode.Single : (ProgrammingMode)Enum.Parse(typeof(ProgrammingMode), userData.ToString());
            //打开默认配置的界面URL,每次打开重新加载
            m_WebViewInitialized = false;
            // LoadUrl is async void, so OnOpen returns at the first await. The view exists by
            // then, but it is not initialised and has no page yet.
            LoadUrl();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Gating on the flag keeps UpdateWebViewRectTransform from touching the view in its
            // first second after load starts.
            if (m_WebViewInitialized)
            {
                UpdateWebViewRectTransform();
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            m_ProgrammingMode = ProgrammingMode.Single;
            m_WebViewInitialized = false;
        }

        /// <summary>
        /// 1. 实例化WebView插件预制体(Canvas WebView)
        /// </summary>
        private async void LoadUrl()
        {
            // A new prefab is created on every open, and its reference replaces the previous one
            // in m_CanvasWebViewPrefab.
            m_CanvasWebViewPrefab = CanvasWebViewPrefab.Instantiate();

            //窗体挂载的父物体
            var webViewRectTransform = m_CanvasWebViewPrefab.transform as RectTransform;
            webViewRectTransform.SetParent(m_Parent.transform);
            //根据需求追加平铺式配置,设置各种显示属性
            webViewRectTransform.anchoredPosition = Vector2.zero;
            // Sized to the screen in pixels at open time; for example, a 1920x1080 screen gives
            // sizeDelta (1920, 1080). Later size changes are handled in OnUpdate once the flag is
            // set.
            webViewRectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
            webViewRectTransform.localScale = Vector3.one;
            //改变显示清晰度
            m_CanvasWebViewPrefab.Resolution = 1f;
            //拖拽模式
            m_CanvasWebViewPrefab.DragMode = DragMode.DragWithinPage;
            //打开键盘
            m_CanvasWebViewPrefab.KeyboardEnabled = true;
            //关闭原生2D模式
            m_CanvasWebViewPrefab.Native2DModeEnabled = false;
            //不使用原生屏幕键盘
            m_CanvasWebViewPrefab.NativeOnScreenKeyboardEnabled = false;
            await m_CanvasWebViewPrefab.WaitUntilInitialized();
            // Registration waits for WaitUntilInitialized, so the service receives a prefab whose
            // WebView is already available.
            GameEntry.WebView.Initialized(m_CanvasWebViewPrefab);
            //窗体第一次打开隐藏
            DisableOrEnableWebForm(true, false);
            //加载网页
            m_CanvasWebViewPrefab.WebView.LoadUrl(FileUrl);
            // A fixed one-second wait, not a load-finished event, decides when per-frame updates
            // begin.
            await Task.Delay(1000);
            m_WebViewInitialized = true;
        }

        public override void DisableOrEnableWebForm(bool hideWebForm, bool openVideoForm)
        {
            base.DisableOrEnableWebForm(hideWebForm, openVideoForm);
            if (m_CanvasWebViewPrefab == null)
            {
                string hideOrShow = hideWebForm ? "隐藏网页界面" : "显示网页界面";
                Debug.LogError($"{hideOrShow}时，m_CanvasWebViewPrefab为空值! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }
            // WebView is null before initialisation. Visible is then left untouched, but the raw
            // images below are still switched.
            if (m_CanvasWebViewPrefab.WebView != null)
            {
                m_CanvasWebViewPrefab.Visible = !hideWebForm;
            }
            var rawImages = m_CanvasWebViewPrefab.GetComponentsInChildren<UnityEngine.UI.RawImage>(true);
            foreach (var rawImage in rawImages)
            {
                rawImage.raycastTarget = !hideWebForm;
                // Hiding makes the images transparent and stops their raycasts, so the invisible
                // page neither shows nor catches clicks meant for UI underneath.
                rawImage.color = hideWebForm ? Color.clear : Color.white;
            }
        }
    }
}
