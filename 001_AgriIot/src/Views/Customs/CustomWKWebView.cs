/*
 * Holds a web view's address and a reload signal: WebURL is a plain property, and Reload flips the
 * IsReloadData bindable flag so each call raises a change notification.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AgriIot.Views
{
    /// <summary>
    ///     自定义View
    /// </summary>
    public class CustomWKWebView : View
    {
        private string m_webURL;


        public static readonly BindableProperty IsReloadDataProperty = BindableProperty.Create(
            propertyName: "IsReloadData",
            returnType: typeof(bool),
            declaringType: typeof(CustomWKWebView),
            defaultValueCreator: (bindable) => false);
        /// <summary>
        ///     通知WebView从新加载
        /// </summary>
        public bool IsWebViewReload
        {
            get => (bool)GetValue(IsReloadDataProperty);
            set => SetValue(IsReloadDataProperty, value);
        }


        /// <summary>
        ///     WebView加载的URL
        /// </summary>
        public string WebURL
        {
            get => m_webURL;
            set => m_webURL = value;
        }


        public void Reload()
        {
            // Toggled so that repeated reloads each notify. Set WebURL first, since changing it
            // alone raises nothing.
            IsWebViewReload = !IsWebViewReload;
        }
    }
}
