/*
 * Formats chart labels: times as a start date plus a number of seconds, and numbers with two
 * decimals.
 */
using System;
using System.Globalization;
using Java.Text;

namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// 曲线图的时间与数值格式
    /// </summary>
    public static class Utils
    {
        public static readonly SimpleDateFormat dateFormat = new SimpleDateFormat("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// 起始时间加上x轴的值(秒,即毫秒差除以1000)后的时间
        /// </summary>
        public static string AddDateMinut(string startDate, SimpleDateFormat format, float value)
        {
            if (string.IsNullOrEmpty(startDate))
            {
                return "";
            }
            // value is in seconds, so 90.5 adds 90500 ms to the parsed start. A start the format
            // cannot parse throws a ParseException.
            long time = format.Parse(startDate).Time + (long)(value * 1000);
            return format.Format(new Java.Util.Date(time));
        }

        /// <summary>
        /// 保留两位小数
        /// </summary>
        public static string FormatTwoDecimal(string value)
        {
            // Rounds to two places, so "3.456" gives "3.46". Text that is not a number throws a
            // FormatException, and null throws an ArgumentNullException.
            return double.Parse(value, CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
