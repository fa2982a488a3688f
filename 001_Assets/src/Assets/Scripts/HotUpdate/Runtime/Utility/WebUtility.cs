/*
 * Reads header values and builds the V request header. The header value is software version and
 * language joined by "|".
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameMain
{
    public static class WebUtility
    {
        /// <summary>
        /// 最近一次网络反馈头信息中的sessid
        /// </summary>
        public static string Sessid { get; private set; }

        /// <summary>
        /// 从网络反馈头信息中读取sessid
        /// </summary>
        public static string GetHeader(Dictionary<string, string> headers, string key)
        {
            string value = null;
            if (headers != null && !string.IsNullOrEmpty(key))
            {
                headers.TryGetValue(key, out value);
            }

            // Overwritten on every call, even with null when headers is null, the key is empty or
            // the key is missing.
            Sessid = value;
            return value;
        }

        /// <summary>
        /// 请求头V: 软件版本|当前语言
        /// </summary>
        public static string GetVParameter()
        {
            return $"{Application.version}|{GameEntry.Localization.Language}";
        }
    }
}
