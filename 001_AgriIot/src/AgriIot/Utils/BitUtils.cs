/*
 * Static helpers that check whether text parses as an integer, a number or a hexadecimal value
 * under the invariant culture, read one bit of an int, and ask for camera permission through
 * LocalPermission.
 */
using System.Globalization;
using System.Threading.Tasks;

namespace AgriIot.Utils
{
    /// <summary>
    /// 输入校验与位操作
    /// </summary>
    public static class BitUtils
    {
        /// <summary>
        /// 是否为有效整数
        /// </summary>
        public static bool IsVoildInt(string value)
        {
            // Surrounding spaces are trimmed first. Null stays null, and TryParse then returns
            // false.
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// 是否为数值(整数或小数)
        /// </summary>
        public static bool IsNumeric(string value)
        {
            return double.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// 取 value 的第 index 位(0 为最低位)
        /// </summary>
        public static bool GetBitValue(int value, int index)
        {
            // Example: value 6 (binary 110) with index 1 gives true, and with index 0 gives false.
            return ((value >> index) & 0x01) == 1;
        }

        /// <summary>
        /// 是否不是两位十六进制数
        /// </summary>
        public static bool IsIllegalHexadecimal(string value)
        {
            // Returns true for null or empty text, or for text that HexNumber parsing rejects,
            // such as "G1".
            return string.IsNullOrEmpty(value) || !int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// 扫码前检查相机权限(未授权时申请)
        /// </summary>
        public static Task<bool> CheckPerssion()
        {
            return LocalPermission.CheckPermissionCammer();
        }
    }
}
