/*
 * Declares an empty class with no members or behavior.
 */
using UnityEngine;

namespace com.zalbevia.f09.webview
{
    public class IOSNativeHelper
    {
    }
}
