/*
 * iOS variant of the web form. It parses the programming mode from userData, creates the canvas
 * web view under the base's parent, waits for it to initialize, registers it and loads the page
 * hidden. Each show or hide applies the recorded state to the view and insets, then recomputes
 * WebPageScale from the screen shape.
 */
using System;
using UnityEngine;
using Vuplex.WebView;

namespace GameMain
{
    public class WebFormIOS : WebForm
    {
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Parsed by enum name; null selects Single, and a name matching no member throws.
            m_ProgrammingMode = userData == null ? ProgrammingMode.Single : (ProgrammingMode)Enum.Parse(typeof(ProgrammingMode), userData.ToString());
            LoadUrl();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            m_ProgrammingMode = ProgrammingMode.Single;
        }

        private async void LoadUrl()
        {
            m_CanvasWebViewPrefab = CanvasWebViewPrefab.Instantiate();
            RectTransform rectTransform =  m_CanvasWebViewPrefab.transform as RectTransform;
            rectTransform.SetParent(m_Parent.transform);
            rectTransform.anchoredPosition = Vector2.zero;
            Rect safeArea = Screen.safeArea;
            rectTransform.sizeDelta = new Vector2(safeArea.width, safeArea.height);
            rectTransform.localScale = Vector3.one;

            m_CanvasWebViewPrefab.Resolution = 1;
            m_CanvasWebViewPrefab.DragMode = DragMode.DragWithinPage;
            m_CanvasWebViewPrefab.KeyboardEnabled = true;
            // 打开2D Native Mode Enabled
            m_CanvasWebViewPrefab.Native2DModeEnabled = true;
            // 使用原生键盘
            m_CanvasWebViewPrefab.NativeOnScreenKeyboardEnabled = true;

            // The WebView is usable only after this await; the page starts hidden with
            // openVideoForm false until a loading progress event shows it.
            await m_CanvasWebViewPrefab.WaitUntilInitialized();
            GameEntry.WebView.Initialized(m_CanvasWebViewPrefab);

            DisableOrEnableWebForm(true, false);
            m_CanvasWebViewPrefab.WebView.LoadUrl(FileUrl);
        }

        /// <summary>
        /// 禁用或启用单机指尖编程的网页界面
        /// </summary>
        public override void DisableOrEnableWebForm(bool hideWebForm, bool openVideoForm)
        {
            base.DisableOrEnableWebForm(hideWebForm, openVideoForm);

            // The flags are already recorded by the base, so later layouts still see them after
            // this early return.
            if (m_CanvasWebViewPrefab == null)
            {
                var temp = hideWebForm ? "隐藏网页界面" : "显示网页界面";
                Debug.LogError(string.Format("{0}时，m_CanvasWebViewPrefab为空值! {1:HH:mm:ss:fff}", temp, DateTime.Now));
                return;
            }

            // 禁用或启用指尖编程View
            if (m_CanvasWebViewPrefab.WebView != null)
            {
                m_CanvasWebViewPrefab.Visible = !hideWebForm;
            }

            // 禁用或启用Image组件
            var rawImages = m_CanvasWebViewPrefab.GetComponentsInChildren<UnityEngine.UI.RawImage>(true);
            // Includes inactive images, so hiding also makes every raw image transparent.
            foreach (var temp1 in rawImages)
            {
                temp1.color = hideWebForm ? Color.clear : Color.white;
            }

            UpdateWebViewRectTransform();

            // Height over width, capped at 9/16 = 0.5625 and rounded to three places; a 2532x1170
            // landscape screen, for example, gives 1170/2532 = 0.462.
            float screenAspect = (float)Screen.height / Screen.width;
            // 经验值，以9:16进行计算
            float webPageScale = screenAspect <= (9f / 16f) ? screenAspect : 9f / 16f;
            WebPageScale = (float)Math.Round(webPageScale, 3);
        }
    }
}
