// Stands in for Plugin.Badge.Abstractions.TabBadge: the badge text and colour attached to a tab's page.
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(TabBadge), default(string));

        /// <summary>
        /// The plugin adds Get/SetBadgeColor; here the colour goes through GetValue/SetValue.
        /// </summary>
        public static readonly BindableProperty BadgeColorProperty =
            BindableProperty.CreateAttached("BadgeColor", typeof(Color), typeof(TabBadge), Color.Default);

        public static void SetBadgeText(BindableObject view, string value) => view.SetValue(BadgeTextProperty, value);
        public static string GetBadgeText(BindableObject view) => (string)view.GetValue(BadgeTextProperty);
    }
}
