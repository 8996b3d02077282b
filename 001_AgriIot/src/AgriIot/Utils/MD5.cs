/*
 * Computes lowercase hex MD5 digests of UTF-8 text and converts millisecond Unix timestamps to
 * local time.
 */
using System;
using System.Text;

namespace AgriIot.Utils
{
    /// <summary>
    /// 签名与时间戳
    /// </summary>
    public static class MD5
    {
        /// <summary>
        /// 32 位小写 MD5(UTF-8)
        /// </summary>
        public static string MD5_32(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Null text is hashed as if it were the empty string.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(32);
                foreach (byte b in hash)
                {
                    // The format "x2" writes each of the 16 bytes as two lowercase hex digits,
                    // which gives 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 毫秒时间戳转本地时间
        /// </summary>
        public static DateTime GetDateTime(long timeStamp)
        {
            // Timestamp 0 gives the Unix epoch shifted into the device's time zone.
            return DateTimeOffset.FromUnixTimeMilliseconds(timeStamp).LocalDateTime;
        }
    }
}
