// Stand-in for GameFramework's Utility (Text.Format, Json backed by Newtonsoft.Json, type lookup by name).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameFramework
{
    public static partial class Utility
    {
        public static class Text
        {
            public static string Format(string format, params object[] args)
            {
                if (format == null) throw new GameFrameworkException("Format is invalid.");
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }
        }

        public static class Json
        {
            /// <summary>
            /// Newtonsoft exceptions reach the caller as they are, while GameFramework's
            /// Utility.Json throws a GameFrameworkException when no JSON helper is set and wraps
            /// any other exception in one.
            /// </summary>
            public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
            public static T ToObject<T>(string json) => JsonConvert.DeserializeObject<T>(json);
            public static object ToObject(Type objectType, string json) => JsonConvert.DeserializeObject(json, objectType);
        }

        internal static class Assembly
        {
            private static readonly Dictionary<string, Type> s_CachedTypes = new Dictionary<string, Type>();

            // Finds a type by full name in every loaded assembly.
            public static Type GetType(string typeName)
            {
                if (string.IsNullOrEmpty(typeName)) return null;
                lock (s_CachedTypes)
                {
                    if (s_CachedTypes.TryGetValue(typeName, out Type cached)) return cached;
                }
                Type type = Type.GetType(typeName);
                if (type == null)
                {
                    foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(typeName);
                        if (type != null) break;
                    }
                }
                if (type != null) lock (s_CachedTypes) s_CachedTypes[typeName] = type;
                return type;
            }
        }
    }
}
