/*
 * Builds, in code, the rows for a device-information list as two kinds of ViewCell: one with a
 * read-only switch and a busy spinner, one with a bold value. Both share the same four-column grid
 * of name, middle element, update time and arrow, so their columns line up. Every shown value
 * comes from bindings to the row's binding context (Name, BooleanValue, Switching1, FullValue,
 * UpdateTime), so the cells keep no data of their own.
 */
using AgriIot.Utils;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Shared colours; ClearColor has alpha 0, so it is fully transparent.
        /// </summary>
        private static readonly Color AccentColor = Color.FromHex("#23AC38");
        private static readonly Color SwitchThumbColor = Color.FromHex("#B0C4DE");
        private static readonly Color ClearColor = new Color(0, 0, 0, 0);

        public DeviceInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The two star columns split whatever width is left after the fixed 140 and 10 columns
        /// equally; e.g. a 400-wide row minus 20 of padding leaves 380 - 150 = 230, giving 115
        /// each.
        /// </summary>
        private static void AddItemColumns(Grid grid)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
        }

        /// <summary>
        /// Each call returns a new Image, because a view can have only one parent and every cell
        /// needs its own arrow.
        /// </summary>
        private static Image CreateArrowImage()
        {
            var arrow = new Image
            {
                Source = ImageSource.FromFile("arrow_right.png"),
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            // Column 3 is the narrow 10-unit column; Scale 1.2 only enlarges the drawing, not the
            // layout slot.
            Grid.SetColumn(arrow, 3);
            return arrow;
        }

        private ViewCell CreateSwitchCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };
            AddItemColumns(grid);

            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            // The transparent AbsoluteLayout gives the middle column a tap area. Because the
            // switch is disabled, the user cannot toggle it directly: taps go to Switch_Tapped,
            // and the shown state comes only from BooleanValue.
            var switchLayout = new AbsoluteLayout { BackgroundColor = ClearColor };
            Grid.SetColumn(switchLayout, 1);
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.Tapped += Switch_Tapped;
            switchLayout.GestureRecognizers.Add(tapGesture);

            var valueSwitch = new Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Center,
                ThumbColor = SwitchThumbColor,
                OnColor = AccentColor,
                Scale = 1.3
            };
            // Proportional bounds (1,1,1,1) with all flags set make the switch fill the whole
            // layout; the spinner below uses the same bounds, so the two overlap.
            AbsoluteLayout.SetLayoutBounds(valueSwitch, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(valueSwitch, AbsoluteLayoutFlags.All);
            valueSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            switchLayout.Children.Add(valueSwitch);

            // Added after the switch, so it draws on top. Its background is transparent on iOS and
            // Android and the platform default elsewhere.
            var busyIndicator = new ActivityIndicator
            {
                Margin = new Thickness(30, 0, 0, 0),
                Color = AccentColor,
                BackgroundColor = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                    ? ClearColor
                    : Color.Default
            };
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
            // Both visibility and running follow Switching1, so the spinner shows and spins only
            // while that value is true.
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
            switchLayout.Children.Add(busyIndicator);

            grid.Children.Add(switchLayout);

            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            grid.Children.Add(CreateArrowImage());

            // StyleId marks this cell kind; value cells get none.
            return new ViewCell { View = grid, StyleId = "SwitchView" };
        }

        /// <summary>
        /// Unlike the switch row, this grid sets ColumnSpacing to 0, and the middle column shows
        /// centred bold text bound to FullValue.
        /// </summary>
        private ViewCell CreateValueCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            AddItemColumns(grid);

            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var valueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentColor,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(valueLabel, 1);
            valueLabel.SetBinding(Label.TextProperty, "FullValue");
            grid.Children.Add(valueLabel);

            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            grid.Children.Add(CreateArrowImage());

            return new ViewCell { View = grid };
        }
    }
}
