/*
 * Extension methods that give Newtonsoft JToken, JObject and JArray, plus List and Dictionary, a
 * small Opt/Get/Put/Set vocabulary. The Opt readers wrap JToken.Value<T>, which looks up the key
 * and converts the token found there to T. List Get and Set index directly, and Dictionary Get
 * returns null for a missing key instead of throwing.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace GameMain
{
    public static class JObjectUtility
    {
        //jToken 为JObject 或者 JArray
        public static JObject OptJsonObject(this JToken jToken, object key)
        {
            return jToken.Value<JObject>(key);
        }

        public static string OptString(this JToken jToken, object key)
        {
            return jToken.Value<string>(key);
        }
        public static T Get<T>(this List<T> list, int key)
        {
            return list[key];
        }

        public static void Set<T>(this List<T> list, int key, T value)
        {
            list[key] = value;
        }

        /// <summary>
        /// The class constraint on K is what allows returning null for an absent key; a present key
        /// mapped to null also yields null, so the two cases look the same to callers.
        /// </summary>
        public static K Get<T, K>(this Dictionary<T, K> dict, T key) where K : class
        {
            if (!dict.ContainsKey(key))
            {
                return null;
            }
            return dict[key];
        }

        /// <summary>
        /// Uses Dictionary.Add, so a duplicate key throws instead of overwriting the existing
        /// value.
        /// </summary>
        public static void Put<T, K>(this Dictionary<T, K> dict, T key, K value)
        {
            dict.Add(key, value);
        }

        //JObject 对象相关的操作
        public static JObject OptJObject(this JObject jObject, object key)
        {
            return jObject.Value<JObject>(key);
        }
        public static bool OptBoolean(this JObject jObject, object key)
        {
            return jObject.Value<bool>(key);
        }
        public static JArray OptJArray(this JObject jObject, object key)
        {
            return jObject.Value<JArray>(key);
        }
        public static void Put(this JObject jObject, string key, JArray value)
        {
            jObject.Add(key, value);
        }


        //JArray 对象相关的操作
        public static JArray OptJsonArray(this JArray jArray, object key)
        {
            return jArray.Value<JArray>(key);
        }

        public static void Put(this JArray jArray, object value)
        {
            jArray.Add(value);
        }

        public static JObject OptJObject(this JArray jArray, object key)
        {
            return jArray.Value<JObject>(key);
        }

        /// <summary>
        /// Casts directly, so an element that is not an object throws InvalidCastException, and an
        /// out-of-range index throws.
        /// </summary>
        public static JObject GetJObject(this JArray jArray, int key)
        {
            return (JObject)jArray[key];
        }

        /// <summary>
        /// Counts by walking the child enumerator once, giving the number of direct elements; an
        /// empty array yields 0.
        /// </summary>
        public static int Length(this JArray jArray)
        {
            int count = 0;
            var jaType = jArray.GetEnumerator();
            while (jaType.MoveNext())
            {
                count++;
            }
            return count;
        }

    }
}
