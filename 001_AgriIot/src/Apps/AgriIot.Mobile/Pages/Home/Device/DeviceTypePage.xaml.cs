/*
 * A device-type page whose layout is built from its XAML, plus a static helper that builds a
 * group-header template for grouped lists: a green 14-point label bound to the group's GroupTitle,
 * stacked with no padding or margin and wrapped in a ViewCell.
 */
using AgriIot.DataLogic;
using AgriIot.Event;
using IOTPlatform.Common;
using IOTPlatform.Event;
using IOTPlatform.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        public DeviceTypePage()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory lambda runs once for each header created, so every group gets its own
            // label and layout rather than sharing one view.
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    TextColor = Color.FromHex("#23AC38"),
                    FontSize = 14
                };
                // The path is resolved against each header's binding context, the group object, so
                // that object needs a GroupTitle property.
                titleLabel.SetBinding(Label.TextProperty, "GroupTitle");

                var layout = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0)
                };
                layout.Children.Add(titleLabel);

                return new ViewCell { View = layout };
            });
        }
    }
}
