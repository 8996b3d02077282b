// Stands in for Java.Text.SimpleDateFormat, Java.Util.Date, Java.Net.URLEncoder and Java.Lang.Exception of
// Mono.Android: dates as milliseconds since 1970 (the phone's clock is UTC), Java's date patterns
// (yyyy MM dd HH mm ss, as in .NET), form URL encoding.
using System;
using System.Globalization;

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            Console.Error.WriteLine(this);
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long time)
        {
            Time = time;
        }

        /// <summary>Milliseconds since 1970-01-01 00:00 UTC.</summary>
        public long Time { get; set; }
    }
}

namespace Java.Text
{
    public class ParseException : Java.Lang.Exception
    {
        public ParseException(string message, int errorOffset) : base(message)
        {
            ErrorOffset = errorOffset;
        }

        public int ErrorOffset { get; }
    }

    public class SimpleDateFormat : Java.Lang.Object
    {
        readonly string m_pattern;

        public SimpleDateFormat(string pattern)
        {
            m_pattern = pattern;
        }

        public Java.Util.Date Parse(string source)
        {
            if (!DateTime.TryParseExact(source, m_pattern, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d))
                throw new ParseException("Unparseable date: \"" + source + "\"", 0);
            return new Java.Util.Date(new DateTimeOffset(d, TimeSpan.Zero).ToUnixTimeMilliseconds());
        }

        public string Format(Java.Util.Date date) =>
            DateTimeOffset.FromUnixTimeMilliseconds(date.Time).UtcDateTime.ToString(m_pattern, CultureInfo.InvariantCulture);
    }
}

namespace Java.Net
{
    public class URLEncoder
    {
        /// <summary>As Java, a null string throws.</summary>
        public static string Encode(string s, string enc) => System.Net.WebUtility.UrlEncode(s ?? throw new ArgumentNullException(nameof(s)));
    }
}
