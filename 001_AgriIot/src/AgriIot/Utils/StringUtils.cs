/*
 * Extension methods that trim input and match it against regular expressions for mobile numbers,
 * phone numbers and email addresses. Null or empty input is always false.
 */
using System.Text.RegularExpressions;

namespace AgriIot.Utils
{
    /// <summary>
    /// 输入格式校验(手机号、电话号、邮箱)
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// 是否为手机号
        /// </summary>
        public static bool IsHandset(this string value)
        {
            // Matches eleven digits that start with 1, with a second digit from 3 to 9.
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value.Trim(), @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// 是否为合法的电话号(手机号或带区号的固定电话)
        /// </summary>
        public static bool IsPhoneNumberValid(this string value)
        {
            // Also accepts a fixed-line number of 7 or 8 digits, optionally preceded by a 3- or
            // 4-digit area code starting with 0 and an optional hyphen, such as 010-12345678.
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value.Trim(), @"^(1[3-9]\d{9}|(0\d{2,3}-?)?\d{7,8})$");
        }

        /// <summary>
        /// 是否为邮箱
        /// </summary>
        public static bool IsEmail(this string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value.Trim(), @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }
    }
}
