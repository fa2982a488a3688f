/*
 * Validates text formats and extracts integers from strings with regular expressions. Each Valid
 * method anchors its pattern with ^ and $, so the whole string has to match, not just part of it.
 * ValidPhoneNumber and ValidEmail accept a string that matches any one of several patterns and
 * turn null into an empty string first. The other Valid methods pass the value straight to Regex,
 * so they need a non-null argument. The Get methods instead search for runs of digits anywhere in
 * the text and return sentinel values when nothing usable is found.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace GameMain
{
    public static class RegexUtility
    {
        /// <summary>
        /// 检验手机号的方法
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidPhoneNumber(string value)
        {
            // Eleven digits: a 1, then a digit from 3 to 9, then nine more digits.
            string patternMainland = @"^[1][3-9][0-9]{9}$";//中国大陆手机号的正则表达式
            string patternMacao = @"^(6|8|9)\d{7}$"; //澳门移动电话 8位号码
            // Either eight digits starting with 5, 6 or 9, or ten digits starting with 09.
            string patternTaiwan = @"^((5|6|9)\d{7}|09\d{8})$";
            string patternJapan = @"^0[789]0\d{8}$";//日本移动电话8位号码
            // A plus sign followed by 1 to 3 and then 7 to 14 digits, so 8 to 17 digits in a row.
            // Any space or dash makes it fail.
            string patternInternational = @"^\+\d{1,3}\d{7,14}$";// 国际移动电话7-14位号码
            // ??= replaces a null value with an empty string before the first match, and the later
            // matches reuse it. An empty string matches none of the five patterns, so null returns
            // false.
            bool mainlan = Regex.IsMatch(value ??= string.Empty, patternMainland);
            bool macao = Regex.IsMatch(value, patternMacao);
            bool taiwan = Regex.IsMatch(value, patternTaiwan);
            bool japan = Regex.IsMatch(value, patternJapan);
            bool international = Regex.IsMatch(value, patternInternational);
            bool mobile = mainlan || macao || taiwan || japan || international;
            return mobile;
        }


        /// <summary>
        /// 验证邮箱地址是否合法
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidEmail(string value)
        {
            // 编写一个正则表达式来验证邮箱地址的规则
            string pattern = @"^[a-zA-Z0-9_-]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$";
            // This looser pattern also allows dots, percent and plus signs in the local part and
            // requires a final label of at least two letters. The address passes if either pattern
            // matches.
            string patternOther = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            bool email = Regex.IsMatch(value ??= string.Empty, pattern) || Regex.IsMatch(value, patternOther);
            return email;
        }


        /// <summary>
        /// 是否身份证号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidIdentityCardNumber(string value)
        {
            // 编写一个正则表达式来验证身份证号的规则
            string pattern = @"^(\d{17}[\dXx]|\d{15})$";
            // Accepts 18 characters (17 digits and then a digit, X or x) or exactly 15 digits.
            // Only length and character classes are checked.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证URL是否符合规则
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidUrl(string value)
        {
            // 编写一个正则表达式来验证URL的规则
            string pattern = @"^(http|https)://[a-zA-Z0-9./?%&=:_-]+$";
            // Only the listed characters may follow the scheme, so a URL containing #, +, ~ or a
            // space fails.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证IP地址是否符合规则
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidIPAddress(string value)
        {
            // 编写一个正则表达式来验证IP地址的规则
            string pattern = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            // Each of the four parts is held to 0 through 255 by the alternation. For example, 255
            // matches 25[0-5] and 249 matches 2[0-4][0-9], while 256 matches no branch. Leading
            // zeros such as 01 or 007 are accepted.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证日期格式是否符合规定
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidDateFormat(string value)
        {
            // 编写一个正则表达式来验证日期格式的规则
            string pattern = @"^\d{4}-\d{1,2}-\d{1,2}$";
            // Only the year-month-day shape is checked, so month and day are not range-tested and
            // a month of 13 still passes.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证邮政编码是否符合规定
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidPostalCode(string value)
        {
            // 编写一个正则表达式来验证邮政编码的规则
            string pattern = @"^[1-9]\d{5}(?!\d)$";
            // Six digits whose first digit is 1 to 9.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证字符串是否符合中文字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidChineseCharacters(string value)
        {
            // 编写一个正则表达式来验证输入是否只包含中文字符
            string pattern = @"^[\u4e00-\u9fa5]+$";
            // The range covers the main CJK ideograph block only, so Chinese punctuation, digits
            // and spaces make the match fail.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证字符串是否都是英文字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidEnglishCharacters(string value)
        {
            // 编写一个正则表达式来验证输入的字符串是否只包含英文字符
            string pattern = @"^[a-zA-Z]+$";
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证给定的字符串是否只包含数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidNumber(string value)
        {
            // 编写一个正则表达式来验证输入的字符串是否只包含数字
            string pattern = @"^\d+$";
            // In .NET, \d without RegexOptions.ECMAScript matches any Unicode decimal digit, not
            // only 0 to 9.
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// 验证WiFi名称是否符合规则
        /// </summary>
        /// <param name="wifiName"></param>
        /// <returns></returns>
        public static bool ValidWiFiName(string wifiName)
        {
            // Only ASCII letters, digits, hyphens and dots are allowed, so names with spaces or
            // underscores fail.
            string pattern = @"^[a-zA-Z0-9\-\.]+$";
            return Regex.IsMatch(wifiName, pattern);
        }

        public static bool ValidDanceStepFile(string fileName)
        {
            // The match is case-sensitive and needs at least one digit. For example,
            // dancestep12.dac passes, while DanceStep12.dac and dancestep.dac fail.
            string pattern = @"^dancestep\d+\.dac$";
            return Regex.IsMatch(fileName, pattern);
        }

        /// <summary>
        /// 获取传入字符串中所包含的第一个uint类型值， 若不存在则返回uint最大值（由于正数集较大，有相当的概率能直接代表无效值）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static uint GetUintValue(string value)
        {
            string pattern = @"\d+";
            // Only the first run of digits is used, and a minus sign is never part of the match,
            // so "-5" yields 5.
            var m = Regex.Match(value, pattern);
            bool parseResult = uint.TryParse(m.Value, out uint uintResult);
            // With no digits m.Value is empty and TryParse fails. A run too large for uint, such
            // as 4294967296, fails too. Both cases return uint.MaxValue, which looks the same as a
            // parsed 4294967295.
            return m.Success && parseResult ? uintResult : uint.MaxValue;
        }

        /// <summary>
        /// 获取传入字符串中所包含的第一个int类型值， 若不存在则返回-1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetIntValue(string value)
        {
            string pattern = @"\d+";
            var m = Regex.Match(value, pattern);
            bool parseResult = int.TryParse(m.Value, out int intResult);
            // Returns -1 when there are no digits or when the run exceeds int.MaxValue, as
            // 2147483648 does. Because the pattern has no sign, a successful result is never
            // negative.
            return m.Success && parseResult ? intResult : -1;
        }

        /// <summary>
        /// 获取传入字符串中所包含的多个int类型值， 无法解析的值记为-1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<int> GetMultiIntValue(string value)
        {
            string pattern = @"\d+";
            // Each maximal digit run becomes one entry, in order. For example, "a12b003c" gives
            // [12, 3]. A run that overflows int becomes -1, so entries still line up with the
            // matches.
            MatchCollection ms = Regex.Matches(value, pattern);
            List<int> result = new List<int>();
            for (int i = 0; i < ms.Count; i++)
            {
                Match m = ms[i];
                if (int.TryParse(m.Value, out int intResult) && m.Success)
                {
                    result.Add(intResult);
                }
                else
                {
                    result.Add(-1);
                }
            }

            return result;
        }
    }
}
