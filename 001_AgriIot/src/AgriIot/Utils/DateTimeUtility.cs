/*
 * Derives the bounds of a day from a DateTime and turns text into a nullable DateTime.
 */
using System;
using System.Globalization;

namespace AgriIot.Utils
{
    /// <summary>
    /// 日期时间处理
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// 当天的开始时刻(00:00:00)
        /// </summary>
        public static DateTime GetStartDate(DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// 当天的结束时刻(23:59:59)
        /// </summary>
        public static DateTime GetEndDate(DateTime date)
        {
            // Next midnight minus one second gives 23:59:59 of the same day, so times within that
            // final second fall after the returned value.
            return date.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// 转为日期时间值
        /// </summary>
        public static DateTime? ParseToDateValue(DateTime date)
        {
            return date;
        }

        /// <summary>
        /// 文本转为日期时间值,无法识别时为 null
        /// </summary>
        public static DateTime? ParseToDateValue(string value)
        {
            // Parsing does not depend on the device culture. Null or unrecognized text returns
            // null.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }
            return null;
        }
    }
}
