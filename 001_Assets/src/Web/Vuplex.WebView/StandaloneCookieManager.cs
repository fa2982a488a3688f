using System.Threading.Tasks;

namespace Vuplex.WebView {

    /// <summary>
    /// Implementation of ICookieManager for the standalone (non-WebGL) platforms.
    /// It uses the same native code under the hood as <c>StandaloneWebView</c>.
    /// </summary>
    public class StandaloneCookieManager : ICookieManager {

        static StandaloneCookieManager _instance;
        /// <summary>
        /// Created on first access, and the same instance is reused afterwards.
        /// </summary>
        public static StandaloneCookieManager Instance {
            get {
                if (_instance == null) {
                    _instance = new StandaloneCookieManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Every method forwards to StandaloneWebView's static cookie functions, so both classes
        /// share one cookie store.
        /// </summary>
        public Task<bool> DeleteCookies(string url, string cookieName = null) {
            return StandaloneWebView.DeleteCookies(url, cookieName);
        }

        public Task<Cookie[]> GetCookies(string url, string cookieName = null) {
            return StandaloneWebView.GetCookies(url, cookieName);
        }

        public Task<bool> SetCookie(Cookie cookie) {
            return StandaloneWebView.SetCookie(cookie);
        }
    }
}
