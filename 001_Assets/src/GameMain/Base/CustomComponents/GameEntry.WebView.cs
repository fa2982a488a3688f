/*
 * Caches the web view helper component from the framework registry during startup, with no
 * shutdown step.
 */
using UnityEngine;

namespace GameMain
{
    public partial class GameEntry : MonoBehaviour
    {
        /// <summary>
        /// 获取网页通讯组件。
        /// </summary>
        public static WebViewHelper WebView
        {
            get;
            private set;
        }

        static partial void InitWebView()
        {
            WebView = UnityGameFramework.Runtime.GameEntry.GetComponent<WebViewHelper>();
        }
    }
}
