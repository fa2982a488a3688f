// Stand-in for Vuplex 3D WebView's internals (Vuplex.WebView.Internal): the in-memory browser state
// (process flag, storage switch, cookie jar) shared by StandaloneWebView and Web.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vuplex.WebView.Internal
{
    internal static class BrowserState
    {
        public static bool ProcessRunning = true;
        public static bool StorageEnabled = true;
        public static readonly CookieJar Cookies = new CookieJar();
    }

    internal class CookieJar
    {
        private readonly List<Cookie> m_Cookies = new List<Cookie>();

        public bool Set(Cookie cookie)
        {
            if (cookie == null || string.IsNullOrEmpty(cookie.Name) || string.IsNullOrEmpty(cookie.Domain)) return false;
            lock (m_Cookies)
            {
                m_Cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                m_Cookies.Add(cookie);
            }
            return true;
        }

        public Cookie[] Get(string url, string name)
        {
            lock (m_Cookies) return m_Cookies.Where(c => Matches(c, url, name)).ToArray();
        }

        public bool Delete(string url, string name)
        {
            lock (m_Cookies) return m_Cookies.RemoveAll(c => Matches(c, url, name)) > 0;
        }

        public void Clear()
        {
            lock (m_Cookies) m_Cookies.Clear();
        }

        private static bool Matches(Cookie cookie, string url, string name)
        {
            if (name != null && cookie.Name != name) return false;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return false;
            string domain = cookie.Domain.TrimStart('.');
            bool hostMatch = string.Equals(uri.Host, domain, StringComparison.OrdinalIgnoreCase)
                || uri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
            return hostMatch && uri.AbsolutePath.StartsWith(string.IsNullOrEmpty(cookie.Path) ? "/" : cookie.Path, StringComparison.Ordinal);
        }
    }
}
