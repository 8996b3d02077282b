// Stands in for Android.Net.Uri of Mono.Android: a URI string.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string m_text;

        Uri(string text)
        {
            m_text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => m_text;
    }
}
