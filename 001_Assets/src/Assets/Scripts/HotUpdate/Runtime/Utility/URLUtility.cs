/*
 * Passes the string unchanged to Application.OpenURL, which asks the platform to open it.
 */
using UnityEngine;

namespace GameMain
{
    public static class URLUtility
    {
        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }
    }
}
