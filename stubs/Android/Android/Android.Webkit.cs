// Stands in for Android.Webkit of Mono.Android: WebView (keeps the address it loads and its settings), its
// settings and clients, and the cookie store (cookies by URL) with CookieSyncManager.
using System.Collections.Generic;
using Android.Content;

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
    }

    public enum CacheModes
    {
        NoCache = 2,
    }

    public class WebSettings : Java.Lang.Object
    {
        public enum RenderPriority
        {
            Normal = 0,
            High = 1,
        }

        public bool DomStorageEnabled { get; set; }

        public bool LoadsImagesAutomatically { get; set; } = true;

        public bool LoadWithOverviewMode { get; set; }

        public bool AllowContentAccess { get; set; } = true;

        public bool UseWideViewPort { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool DisplayZoomControls { get; set; } = true;

        public MixedContentHandling MixedContentMode { get; set; }

        public bool BlockNetworkImage { get; set; }

        public CacheModes CacheMode { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public bool PluginsEnabled { get; set; }

        public bool SupportZoom { get; private set; } = true;

        public RenderPriority Priority { get; private set; }

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }

        public void SetRenderPriority(RenderPriority priority)
        {
            Priority = priority;
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebView : Android.Views.ViewGroup
    {
        WebViewClient m_client;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        /// <summary>The stand-in draws no page: its content has no height.</summary>
        public int ContentHeight => 0;

        public int Loads { get; private set; }

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            m_client = client;
        }

        public void SetVerticalScrollbarOverlay(bool overlay)
        {
        }

        public void SetHorizontalScrollbarOverlay(bool overlay)
        {
        }

        public void LoadUrl(string url)
        {
            Url = url;
            Loads++;
            // Calls OnPageFinished at once, inside LoadUrl, with nothing fetched; Android loads
            // the page asynchronously and reports the finish later on the UI thread.
            m_client?.OnPageFinished(this, url);
        }

        public void Reload()
        {
            if (Url != null)
                LoadUrl(Url);
        }

        public override IEnumerable<string> ScreenLines()
        {
            var cookie = Url == null ? null : CookieManager.Instance.GetCookie(Url);
            yield return "WebView \"" + Url + "\"" + (cookie != null ? " cookie " + cookie : "");
        }
    }

    /// <summary>The web views' cookie store: cookies by URL.</summary>
    public sealed class CookieManager
    {
        readonly Dictionary<string, string> m_cookies = new Dictionary<string, string>();

        public static CookieManager Instance { get; } = new CookieManager();

        public bool AcceptCookie { get; private set; } = true;

        public void SetAcceptCookie(bool accept)
        {
            AcceptCookie = accept;
        }

        public void SetCookie(string url, string value)
        {
            // Replaces the whole value stored under this exact URL string; Android parses the
            // cookie and merges it with the others kept for its domain and path.
            lock (m_cookies) m_cookies[url] = value;
        }

        public string GetCookie(string url)
        {
            lock (m_cookies) return m_cookies.TryGetValue(url, out var v) ? v : null;
        }

        public void RemoveSessionCookie()
        {
            // Clears every cookie, just as RemoveAllCookie does; Android removes only the session
            // cookies and keeps the persistent ones.
            lock (m_cookies) m_cookies.Clear();
        }

        public void RemoveAllCookie()
        {
            lock (m_cookies) m_cookies.Clear();
        }

        /// <summary>Writes the cookies to storage: they are kept in memory here.</summary>
        public void Flush()
        {
        }
    }

    public sealed class CookieSyncManager : Java.Lang.Object
    {
        public static CookieSyncManager Instance { get; private set; }

        public static CookieSyncManager CreateInstance(Context context) => Instance ?? (Instance = new CookieSyncManager());

        public void Sync()
        {
        }
    }
}
