// Stand-in for UnityGameFramework.Runtime.Log: leveled log lines with format arguments, written to UnityEngine.Debug.
namespace UnityGameFramework.Runtime
{
    public static class Log
    {
        private static string Text(object message) => message == null ? "Null" : message.ToString();
        private static string Text(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        /// <summary>
        /// These methods carry no conditional-compilation attributes, so every level always reaches
        /// UnityEngine.Debug, unlike the real Log with its per-level build symbols.
        /// </summary>
        public static void Debug(object message) => UnityEngine.Debug.Log(Text(message));
        public static void Debug(string format, params object[] args) => UnityEngine.Debug.Log(Text(format, args));
        public static void Info(object message) => UnityEngine.Debug.Log(Text(message));
        public static void Info(string format, params object[] args) => UnityEngine.Debug.Log(Text(format, args));
        public static void Warning(object message) => UnityEngine.Debug.LogWarning(Text(message));
        public static void Warning(string format, params object[] args) => UnityEngine.Debug.LogWarning(Text(format, args));
        public static void Error(object message) => UnityEngine.Debug.LogError(Text(message));
        public static void Error(string format, params object[] args) => UnityEngine.Debug.LogError(Text(format, args));
        public static void Fatal(object message) => UnityEngine.Debug.LogError("[Fatal] " + Text(message));
        public static void Fatal(string format, params object[] args) => UnityEngine.Debug.LogError("[Fatal] " + Text(format, args));
    }
}
