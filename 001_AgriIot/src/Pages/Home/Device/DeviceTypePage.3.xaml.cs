/*
 * Builds the two kinds of list row this page can show, in code rather than markup: a switch row
 * showing a device's online state and a value row showing a reading. Both start from the same
 * four-column grid and end with the same arrow image in the last column. Each view binds by
 * property name, so the row shows whatever object is set as the cell's binding context, which must
 * expose the bound properties.
 */
using AgriIot.Models;
using AgriIot.Services;
using AgriIot.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        public DeviceTypePage()
        {
            // The XAML views must exist before the binding context is set, so their bindings
            // resolve against the page's own properties.
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// Columns 2 and 3 are fixed at 140 and 10 units, and the two star columns split what is
        /// left equally. For example, a 400-wide row minus 20 of padding leaves 380, minus 150
        /// gives 230, so each star column is 115.
        /// </summary>
        private static Grid CreateRowGrid()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            return grid;
        }

        private static Image CreateArrowImage()
        {
            var arrow = new Image
            {
                Source = "arrow_right.png",
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            // Column 3 is the 10-unit column, so the arrow is scaled to fit that narrow width.
            Grid.SetColumn(arrow, 3);
            return arrow;
        }

        private static ViewCell CreateSwitchCell()
        {
            // The image, dot and name label set no column, so all three sit on top of each other
            // in column 0.
            var grid = CreateRowGrid();
            grid.RowSpacing = 0;

            var devImage = new Image();
            devImage.SetBinding(Image.SourceProperty, "DevImage");
            grid.Children.Add(devImage);

            var onlineDot = new BoxView
            {
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center
            };
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            // The dot and the switch both bind to IsOnline, so they always agree on the online
            // state.
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            grid.Children.Add(onlineDot);

            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var switchLayout = new AbsoluteLayout();
            Grid.SetColumn(switchLayout, 1);

            // The switch is disabled so the user cannot toggle it. It only reflects the bound
            // state.
            var stateSwitch = new Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = Color.FromHex("#23AC38"),
                Scale = 1.2
            };
            // With proportional flags, a bounds rectangle of (1, 1, 1, 1) makes the view fill the
            // whole absolute layout.
            AbsoluteLayout.SetLayoutBounds(stateSwitch, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stateSwitch, AbsoluteLayoutFlags.All);
            stateSwitch.SetBinding(Switch.IsToggledProperty, "IsOnline");
            switchLayout.Children.Add(stateSwitch);

            var busyIndicator = new ActivityIndicator
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(80, 0, 0, 0),
                Scale = 1.5,
                Color = Color.FromHex("#23AC38")
            };
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
            switchLayout.Children.Add(busyIndicator);

            grid.Children.Add(switchLayout);

            // Both cell builders put the update time in the 140-unit column, so it lines up across
            // the two row kinds.
            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            grid.Children.Add(CreateArrowImage());

            return new ViewCell
            {
                StyleId = "SwitchView",
                View = grid
            };
        }

        private static ViewCell CreateValueCell()
        {
            // Unlike the switch row, this row has no image or online dot. Column 1 holds the value
            // label instead of the switch.
            var grid = CreateRowGrid();
            grid.VerticalOptions = LayoutOptions.CenterAndExpand;
            grid.BackgroundColor = Color.Red;

            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var valueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#23AC38"),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(valueLabel, 1);
            // The value comes from FullValue, a single string from the bound object, rather than
            // from separate value and unit fields.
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
