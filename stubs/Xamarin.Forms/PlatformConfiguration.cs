// Stand-in for Xamarin.Forms.PlatformConfiguration.iOSSpecific and .AndroidSpecific:
// the per-platform attached properties the app sets. They change only how the real platforms draw, so they only keep their values.
namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty =
            BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum ToolbarPlacement { Default, Top, Bottom }

    /// <summary>
    /// Only the attached properties are declared in this stub; in Xamarin.Forms this class also has
    /// Get and Set methods for each of them, such as SetOffscreenPageLimit, called through
    /// On&lt;Android&gt;().
    /// </summary>
    public static class TabbedPage
    {
        public static readonly BindableProperty OffscreenPageLimitProperty =
            BindableProperty.CreateAttached("OffscreenPageLimit", typeof(int), typeof(TabbedPage), 3);
        public static readonly BindableProperty IsSwipePagingEnabledProperty =
            BindableProperty.CreateAttached("IsSwipePagingEnabled", typeof(bool), typeof(TabbedPage), true);
        public static readonly BindableProperty IsSmoothScrollEnabledProperty =
            BindableProperty.CreateAttached("IsSmoothScrollEnabled", typeof(bool), typeof(TabbedPage), true);
        public static readonly BindableProperty ToolbarPlacementProperty =
            BindableProperty.CreateAttached("ToolbarPlacement", typeof(ToolbarPlacement), typeof(TabbedPage), ToolbarPlacement.Top);
        public static readonly BindableProperty BarItemColorProperty =
            BindableProperty.CreateAttached("BarItemColor", typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarSelectedItemColorProperty =
            BindableProperty.CreateAttached("BarSelectedItemColor", typeof(Color), typeof(TabbedPage), Color.Default);
    }
}
