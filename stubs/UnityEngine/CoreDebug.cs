// Stand-in for Unity's UnityEngine.Debug: log lines go to standard output, drawing does nothing.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        /// <summary>
        /// Fixed at true in this stub; in Unity it is true only in the editor and in development
        /// builds, and false in release players.
        /// </summary>
        public static bool isDebugBuild => true;

        /// <summary>
        /// The context argument is ignored here, whereas Unity uses it to link the message to that
        /// object in the editor console.
        /// </summary>
        static void Write(LogType type, object message, Object context = null)
        {
            string prefix = type switch { LogType.Error => "[Error] ", LogType.Warning => "[Warning] ", LogType.Exception => "[Exception] ", LogType.Assert => "[Assert] ", _ => "" };
            string text = prefix + (message == null ? "Null" : message.ToString());
            lock (s_Lock) Console.Out.WriteLine(text);
            Application.RaiseLog(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);

        // Drawing helpers draw nothing here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
