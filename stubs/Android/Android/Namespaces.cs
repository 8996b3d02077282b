// Stands in for the Mono.Android namespaces that the built head files import with `using` but call nothing
// from yet (Android.Graphics, Android.Views), and Android.Webkit's CookieManager: each needs a type to exist.
namespace Android.Graphics
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Views
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Webkit
{
    /// <summary>The web views' cookie store: cookies by URL.</summary>
    public sealed class CookieManager
    {
        readonly System.Collections.Generic.Dictionary<string, string> m_cookies = new System.Collections.Generic.Dictionary<string, string>();
        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value)
        {
            lock (m_cookies) m_cookies[url] = value;
        }

        public string GetCookie(string url)
        {
            lock (m_cookies) return m_cookies.TryGetValue(url, out var v) ? v : null;
        }
    }
}
