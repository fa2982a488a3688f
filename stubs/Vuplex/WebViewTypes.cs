// Stand-in for Vuplex 3D WebView's core types (Vuplex.WebView: IWebView, EventArgs<T>, DragMode, Cookie,
// ICookieManager). Nothing is rendered; a web view holds its URL and state.
using System;
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { Value = value; }
        public readonly T Value;
    }

    public enum DragMode { DragWithinPage }

    public interface IWebView
    {
        string Url { get; }
        event EventHandler<EventArgs<string>> MessageEmitted;
        void LoadUrl(string url);
        void PostMessage(string message);
    }

    public class Cookie
    {
        public string Name;
        public string Value;
        public string Domain;
        public string Path = "/";
    }

    public interface ICookieManager
    {
        Task<bool> DeleteCookies(string url, string cookieName = null);
        Task<Cookie[]> GetCookies(string url, string cookieName = null);
        Task<bool> SetCookie(Cookie cookie);
    }
}
