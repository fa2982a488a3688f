/*
 * Converts between millisecond counts since 1970 and DateTime values or display strings, parses
 * GMT header-style times and formats elapsed durations, each as a standalone static helper with no
 * shared state. The millisecond-to-date direction anchors the 1970 epoch in local time, while the
 * date-to-millisecond direction goes through UTC, so the returned DateTime is local-kind.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 时间日期工具包
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// 获取系统时间(毫秒)
        /// </summary>
        /// <param name="millisecond">毫秒</param>
        /// <returns>系统时间</returns>
        public static DateTime GetDateTime(ulong millisecond)
        {
            // The epoch is converted to local time first, so the result is a local-kind DateTime
            // for the same instant the UTC count names.
            var start = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            // One millisecond is 10,000 ticks, so 1500 ms becomes 15,000,000 ticks, 1.5 s after
            // the epoch.
            millisecond *= 1000 * 10;
            System.TimeSpan timeSpan = new System.TimeSpan((long)millisecond);
            return start.Add(timeSpan);
        }

        /// <summary>
        /// 获取系统时间(毫秒)
        /// </summary>
        /// <param name="millisecond">毫秒</param>
        /// <returns>系统时间</returns>
        public static string FormatDateTime(ulong millisecond)
        {
            var start = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            millisecond *= 1000 * 10;
            System.TimeSpan timeSpan = new System.TimeSpan((long)millisecond);
            var dateTime = start.Add(timeSpan);
            return string.Format("{0:yyyy/MM/dd HH:mm:ss}", dateTime);
        }

        /// <summary>
        /// 日期时间转换为毫秒
        /// </summary>
        /// <param name="dateTime">日期时间</param>
        /// <returns>毫秒</returns>
        public static ulong GetMillisecond(DateTime dateTime)
        {
            // ToUniversalTime converts local or unspecified values to UTC before the fixed tick
            // offset is removed, and dividing by 10,000 ticks per millisecond truncates any
            // sub-millisecond part.
            return (ulong)((dateTime.ToUniversalTime().Ticks - 621355968000000000) / 10000);
        }

        /// <summary>
        /// 日期时间字符串转换为毫秒
        /// </summary>
        /// <param name="dateTimeStringValue">日期时间字符串</param>
        /// <returns>毫秒</returns>
        public static ulong GetMillisecond(string dateTimeStringValue)
        {
            // Parsing follows the current culture, and an unparseable string falls back to the
            // 1970 UTC epoch instead of throwing.
            if (!DateTime.TryParse(dateTimeStringValue, out var result))
            {
                result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }

            var dateTime = result.ToUniversalTime();
            return (ulong)((dateTime.Ticks - 621355968000000000) / 10000);
        }

        /// <summary>
        /// 获取格林威治标准时间
        /// </summary>
        /// <param name="gmtTime"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(string gmtTime)
        {
            // Only English day and month abbreviations with a literal GMT suffix are accepted, and
            // AdjustToUniversal makes the parsed value UTC-kind.
            if (!DateTime.TryParseExact(gmtTime, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal, out DateTime dateTime))
            {
                Debug.LogError($"格林威治标准时间获取失败! {DateTime.Now:HH:mm:ss:fff}");
                // On failure the caller gets the local current time, not an exception, so the
                // result kind differs from the success path.
                return DateTime.Now;
            }

            return dateTime;
        }

        /// <summary>
        /// 获取时间 <example>17:00:10:008</example>
        /// </summary>
        /// <param name="totalTime">毫秒</param>
        /// <param name="ignoreHours">是否忽略时</param>
        /// <returns></returns>
        public static string GetDateTime(int totalTime, bool ignoreHours = true)
        {
            // Example: 3,723,456 ms is 3723.456 s, giving hours 1, minutes 62 mod 60 = 2, seconds
            // 3 and fraction 456.
            float realTime = (float)totalTime / 1000;

            // 计算小时部分
            int hours = Mathf.FloorToInt(realTime / 3600);

            // 计算分钟部分
            int minutes = Mathf.FloorToInt((realTime / 60) % 60);

            // 计算秒部分
            int seconds = Mathf.FloorToInt(realTime % 60);

            var fract = totalTime % 1000;

            if (!ignoreHours)
            {
                return $"{hours:D2}:{minutes:D2}:{seconds:D2}:{fract:D3}";
            }
            else
            {
                // Hours are dropped rather than folded into minutes, so the same 3,723,456 ms
                // prints as 02:03:456.
                return $"{minutes:D2}:{seconds:D2}:{fract:D3}";
            }
        }
    }
}
