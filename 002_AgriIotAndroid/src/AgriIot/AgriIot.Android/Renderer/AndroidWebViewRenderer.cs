/*
 * Shows a Forms custom web view as a native Android WebView. On first attach it sets up the
 * WebView's settings, writes the API client's current token as a cookie for the server domain and
 * loads the element's URL. Only after that does it hand the WebView over as the native control.
 * Changing the element's reload property reloads the page. The element is kept in a static field
 * so the nested WebViewClient can resize it after a page finishes.
 */
using Android.Runtime;
using System;
using System.ComponentModel;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AgriIot.Droid.Renderer;
using Android.Widget;
using Android.Webkit;
using Android.Content;
using Android.OS;
using Android.Views;
using AgriIot.Api;
using Java.Net;
using AgriIot.Views;
using AgriIot.Droid.Renderer;
using static Android.Graphics.Drawables.TransitionDrawable;
using System.Threading.Tasks;

[assembly: ExportRenderer(typeof(AgriIot.Views.CustomWKWebView), typeof(AgriIot.Droid.Renderer.AndroidWebViewRenderer))]
namespace AgriIot.Droid.Renderer
{
    public class AndroidWebViewRenderer : ViewRenderer<CustomWKWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Static, so every renderer instance shares it and the element attached most recently is
        /// the one all of them see.
        /// </summary>
        private static CustomWKWebView m_view;
        private Android.Webkit.WebView m_webView;
        private LinearLayout m_layout;
        public AndroidWebViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomWKWebView> e)
        {
            base.OnElementChanged(e);

            // Setup runs only on the first attach. A detach (no new element) or a swap to another
            // element leaves the existing WebView as it is.
            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }
            m_layout = new LinearLayout(this.Context);
            m_view = e.NewElement;
            m_webView = new Android.Webkit.WebView(Android.App.Application.Context);
            WebSettings webSettings = m_webView.Settings;
            webSettings.DomStorageEnabled = true;//支持Dom Storage
            webSettings.LoadsImagesAutomatically = true;
            webSettings.LoadWithOverviewMode = true;
            webSettings.AllowContentAccess = true;
            m_webView.VerticalScrollBarEnabled = false;
            m_webView.SetVerticalScrollbarOverlay(false);//取消滚动条白边效果
            m_webView.HorizontalScrollBarEnabled = false;
            m_webView.SetHorizontalScrollbarOverlay(false);//取消滚动条白边效果
            webSettings.UseWideViewPort = true;//任意比例缩放
            webSettings.LoadWithOverviewMode = true;  //适应比例大小
            webSettings.SetSupportZoom(true); //支持缩放，默认为true。是下面那个的前提。
            webSettings.BuiltInZoomControls = true; //设置内置的缩放控件。若为false，则该WebView不可缩放
            webSettings.DisplayZoomControls = false;//隐藏原生的缩放控件

            // The check is strictly greater than 21, so mixed HTTP/HTTPS content is allowed only
            // from API 22 up.
            if ((int)Android.OS.Build.VERSION.SdkInt > 21)
            {
                webSettings.MixedContentMode = MixedContentHandling.AlwaysAllow; //支持https、http混合模式
            }
            webSettings.BlockNetworkImage = false;//是否阻止加载网络图片  协议http or https
            webSettings.CacheMode = CacheModes.NoCache; //设置缓存
            m_webView.Enabled = false;
            webSettings.JavaScriptEnabled = true; //设置可以支持js
            m_webView.SetWebChromeClient(new WebChromeClient());//加入WebChromeClient 
            webSettings.PluginsEnabled = true;//支持插件
            webSettings.SetRenderPriority(Android.Webkit.WebSettings.RenderPriority.High);
            webSettings.UseWideViewPort = true;//设置此属性，可任意比例缩放。l
            m_webView.ScrollBarSize = 0;
            m_webView.ScrollBarStyle = ScrollbarStyles.InsideOverlay;//滚动条在WebView内侧显示

            // A missing token becomes an empty string, so the cookie is still written as "token=".
            // This call also starts the page load, so it must run after m_view and m_webView are
            // assigned.
            syncCookie(ApiClient.GetInstance().Token ?? "");//登录前还没有令牌
            SetNativeControl(m_webView);


        }

        /// <summary>
        /// Any exception during the property update is swallowed, so a failing reload never reaches
        /// the caller.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                if (e.PropertyName == CustomWKWebView.IsReloadDataProperty.PropertyName)
                {
                    // The page reloads on every change of this property, whatever the new value
                    // is.
                    m_webView.Reload();
                }
            }
            catch
            {

            }

        }

        private class XamWebViewClient : WebViewClient
        {
            /// <summary>
            /// Waits up to about one second (10 checks, 100 ms apart) for the page to report a
            /// content height. After that it sets a fixed 200x300 size request, whether or not any
            /// content appeared.
            /// </summary>
            public async override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                if (m_view != null)
                {
                    int i = 10; // timeout 1 seconds
                    while (i-- > 0 && view.ContentHeight == 0)
                    {
                        await Task.Delay(100);
                    }
                    m_view.WidthRequest = 200;
                    m_view.HeightRequest = 300;
                }

            }
            /// <summary>
            /// Returning true cancels the navigation, so tapped links do not load.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                return true;
            }
        }

        /// <summary>
        /// Clears every existing cookie, writes only the token cookie, saves it and then loads the
        /// element's WebURL, so the first request already carries the token.
        /// </summary>
        [Obsolete]
        private void syncCookie(string cookieList)
        {
            // The cookie is scoped to whatever URL ApiClient.ServerUrl returns for this argument.
            string domain = ApiClient.ServerUrl("http://203.0.113.10:5001//real");
            CookieSyncManager cookieManager;
            cookieManager = CookieSyncManager.CreateInstance(MainActivity.Current);
            Android.Webkit.CookieManager COOKIEMANAGER;
            COOKIEMANAGER = Android.Webkit.CookieManager.Instance;

            COOKIEMANAGER.SetAcceptCookie(true);
            COOKIEMANAGER.RemoveSessionCookie();
            COOKIEMANAGER.RemoveAllCookie();
            // Form-encodes the token so that separators cannot break the cookie string; for
            // example "a b=c" becomes "a+b%3Dc".
            var value = URLEncoder.Encode(cookieList, "UTF-8");
            COOKIEMANAGER.SetCookie(domain, "token=" + value);
            //同步cookie
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                COOKIEMANAGER.Flush();
            }
            else
            {
                Android.Webkit.CookieSyncManager.Instance.Sync();
            }
            m_webView.LoadUrl(m_view.WebURL);
        }
        /// <summary>
        /// Measures and places m_layout to exactly fill the renderer's bounds, with coordinates
        /// relative to the renderer. For example, l=10 and r=310 give a width of 300 at x=0.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            m_layout.Measure(msw, msh);

            m_layout.Layout(0, 0, r - l, b - t);
        }
    }

    /// <summary>
    ///防止在Webview中加载的URL总在浏览器中打开，形成弹窗。
    /// </summary>
    public class CustomWebViewClient : WebViewClient
    {
        private string m_url;
        public CustomWebViewClient(string url)
        {
            m_url = url;
        }
        /// <summary>
        /// Every navigation request is replaced by a load of the fixed URL given to the
        /// constructor, so the view always returns to that page.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            view.LoadUrl(m_url);
            return true;
        }
    }

}
