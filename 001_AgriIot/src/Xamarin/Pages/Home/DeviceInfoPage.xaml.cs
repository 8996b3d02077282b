/*
 * Builds a Xamarin.Forms page whose layout comes from compiled XAML, plus a code-built list row
 * template. Each row places a bound name, value and update time side by side in a fixed grid.
 */
using AgriIot.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        public DeviceInfoPage()
        {
            // Creates the controls declared in the page's XAML; elements named there stay null
            // until this runs.
            InitializeComponent();
        }

        // Row template for the device's data list: name, value and update time.
        private static ViewCell CreateDeviceDataCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The two star columns share whatever width the fixed 140 and 10 columns leave, e.g.
            // 400 wide minus 20 padding minus 150 gives 115 each.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            // With no column set, the name label stays in column 0.
            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var valueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromRgb(35, 172, 56),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(valueLabel, 1);
            valueLabel.SetBinding(Label.TextProperty, "Value");
            grid.Children.Add(valueLabel);

            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            // Text aligns right inside the 140-wide column; column 3 stays empty as a right-hand
            // gap.
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            return new ViewCell { View = grid };
        }
    }
}
