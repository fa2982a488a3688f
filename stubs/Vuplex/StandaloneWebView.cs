// Stand-in for Vuplex 3D WebView's desktop implementation (Vuplex.WebView.StandaloneWebView) and its static
// Web class: a web view that holds its URL and state and draws nothing. No page script runs, so MessageEmitted
// (raised by a page's window.vuplex.postMessage) never fires and PostMessage has no page to reach; cookies and
// storage are kept in memory.
using System;
using System.Threading.Tasks;
using Vuplex.WebView.Internal;

namespace Vuplex.WebView
{
    public class StandaloneWebView : IWebView
    {
        public string Url { get; private set; }
        public bool IsDisposed { get; private set; }
        public event EventHandler<EventArgs<string>> MessageEmitted;

        public void LoadUrl(string url)
        {
            ThrowIfDisposed();
            if (string.IsNullOrEmpty(url)) throw new ArgumentException("url is empty", nameof(url));
            Url = url;
        }

        public void PostMessage(string message)
        {
            ThrowIfDisposed();
        }

        public void Dispose()
        {
            IsDisposed = true;
            MessageEmitted = null;
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed) throw new InvalidOperationException("The web view has been disposed.");
        }

        public static Task TerminateBrowserProcess()
        {
            BrowserState.ProcessRunning = false;
            return Task.CompletedTask;
        }

        public static Task<bool> DeleteCookies(string url, string cookieName = null) => Task.FromResult(BrowserState.Cookies.Delete(url, cookieName));
        public static Task<Cookie[]> GetCookies(string url, string cookieName = null) => Task.FromResult(BrowserState.Cookies.Get(url, cookieName));
        public static Task<bool> SetCookie(Cookie cookie) => Task.FromResult(BrowserState.Cookies.Set(cookie));
    }

    public static class Web
    {
        public static void SetStorageEnabled(bool enabled)
        {
            BrowserState.StorageEnabled = enabled;
        }

        public static void ClearAllData()
        {
            BrowserState.Cookies.Clear();
        }
    }
}
