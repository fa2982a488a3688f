/*
 * Java-style extension methods over Dictionary, List, JObject, JArray and FileStream, so code
 * written against HashMap and org.json reads the same in C#. The opt methods return null, "" or
 * false for a missing key, an out-of-range index or the wrong token type. The get methods on lists
 * and arrays throw instead. All string and boolean reads go through TokenToString and
 * TokenToBoolean.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Modules.Communication
{
    /// <summary>
    /// 按 Java(org.json / HashMap / ArrayList) 的写法访问 Json、字典和列表
    /// </summary>
    public static class JsonExtension
    {
        //HashMap.get: 没有该键时返回默认值
        public static V get<K, V>(this Dictionary<K, V> dict, K key)
        {
            // A missing key gives default(V), such as null or 0, so a stored 0 and a missing key
            // look the same.
            V value;
            return dict.TryGetValue(key, out value) ? value : default(V);
        }

        //HashMap.put: 有则覆盖
        public static void put<K, V>(this Dictionary<K, V> dict, K key, V value)
        {
            dict[key] = value;
        }

        /// <summary>
        /// Unlike the dictionary get, an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static T get<T>(this List<T> list, int index)
        {
            return list[index];
        }

        //JObject 对象相关的操作
        public static JObject optJObject(this JObject jObject, string key)
        {
            // Null when the key is missing or its value is not an object, for example an array.
            return jObject[key] as JObject;
        }

        public static JArray optJArray(this JObject jObject, string key)
        {
            return jObject[key] as JArray;
        }

        public static string optString(this JObject jObject, string key)
        {
            return TokenToString(jObject[key]);
        }

        public static bool optBoolean(this JObject jObject, string key)
        {
            return TokenToBoolean(jObject[key]);
        }

        public static void put(this JObject jObject, string key, object value)
        {
            // A value that is already a JToken is stored as is. Others such as 5 or "a" are
            // wrapped in a JValue, and null becomes a JSON null.
            jObject[key] = value as JToken ?? new JValue(value);
        }

        //JArray 对象相关的操作
        public static int Length(this JArray jArray)
        {
            return jArray.Count;
        }

        public static JObject optJObject(this JArray jArray, int index)
        {
            return Opt(jArray, index) as JObject;
        }

        public static JObject optJSONObject(this JArray jArray, int index)
        {
            return Opt(jArray, index) as JObject;
        }

        public static JArray optJSONArray(this JArray jArray, int index)
        {
            return Opt(jArray, index) as JArray;
        }

        public static string optString(this JArray jArray, int index)
        {
            return TokenToString(Opt(jArray, index));
        }

        public static JObject getJObject(this JArray jArray, int index)
        {
            // Throws when the element is not an object. An out-of-range index already throws from
            // the indexer.
            JObject jObject = jArray[index] as JObject;
            if (jObject == null)
            {
                throw new JsonException("JSONArray[" + index + "] is not a JSONObject.");
            }
            return jObject;
        }

        public static void put(this JArray jArray, object value)
        {
            jArray.Add(value as JToken ?? new JValue(value));
        }

        //OutputStream.write
        public static void write(this FileStream fs, byte[] bytes)
        {
            fs.Write(bytes, 0, bytes.Length);
        }

        private static JToken Opt(JArray jArray, int index)
        {
            // The range check lets the opt methods return null for -1 or Count instead of
            // throwing.
            return index < 0 || index >= jArray.Count ? null : jArray[index];
        }

        //没有该键时返回 ""，值为 null 时返回 "null"（与 Android 的 org.json 相同）
        private static string TokenToString(JToken token)
        {
            if (token == null)
            {
                return "";
            }
            if (token.Type == JTokenType.Null)
            {
                return "null";
            }
            if (token.Type == JTokenType.String)
            {
                return (string)token;
            }
            // Numbers, booleans, objects and arrays become compact JSON text: 5 gives "5", and
            // {"a": 1} gives {"a":1}.
            return token.ToString(Formatting.None);
        }

        private static bool TokenToBoolean(JToken token)
        {
            if (token == null)
            {
                return false;
            }
            if (token.Type == JTokenType.Boolean)
            {
                return (bool)token;
            }
            // Only a boolean true or the string "true" in any letter case gives true. A 1, "yes"
            // or a JSON null give false.
            return token.Type == JTokenType.String && "true".Equals(((string)token).ToLowerInvariant());
        }
    }
}
