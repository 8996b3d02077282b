/*
 * Shows a single device's quantity-and-timer control page and builds a list-cell template for
 * device rows. The constructor stores the passed DeviceViewModel in a field and also makes it the
 * page's binding context, so XAML bindings and the tap handlers share one object.
 * CreateDeviceItemTemplate returns a DataTemplate whose factory builds a three-row grid for each
 * cell and binds every view by property name to that cell's own binding context. Taps inside the
 * template reach the page's handlers: the switch area calls Switch_Toggled and the parameter row
 * calls Modify_TapGestureRecognizer_Tapped.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DingliangDingshiControlPage : ContentPage
    {
        /// <summary>
        /// The same instance as BindingContext, kept so the handlers can change it without casting
        /// the binding context back.
        /// </summary>
        DeviceViewModel DeviceInfo;
        public DingliangDingshiControlPage(DeviceViewModel deviceInfo)
        {
            // The XAML-built elements exist before the context is assigned in the next line, so
            // they pick it up through normal context inheritance.
            InitializeComponent();
            BindingContext = this.DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Receives the view the gesture recognizer is attached to, which in the template is the
        /// parameter grid. It returns quietly for any sender that is not a View, and the view
        /// always ends up enabled again.
        /// </summary>
        public void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var view = sender as View;
            if (view == null)
                return;
            view.IsEnabled = false;
            view.IsEnabled = true;
        }

        /// <summary>
        /// An async void event handler, so an exception after the await cannot be caught by the
        /// caller and goes straight to the synchronization context.
        /// </summary>
        public async void Switch_Toggled(object sender, EventArgs e)
        {
            var view = sender as View;
            if (view == null)
                return;
            // The sender is the whole switch area (switch plus busy indicator), so the entire area
            // stays disabled for about 500 ms before the last line enables it again.
            view.IsEnabled = false;
            // This sets the flag on the page's DeviceInfo, not on the item bound to the row that
            // was tapped.
            this.DeviceInfo.SwitchDianCi = true;
            await Task.Delay(500);
            view.IsEnabled = true;
        }

        DataTemplate CreateDeviceItemTemplate()
        {
            // The factory runs each time the list needs a new cell, so every cell gets its own
            // views. The colour value below is created again on each call.
            return new DataTemplate(() =>
            {
                var green = Color.FromHex("#23AC38");

                // Layout of the row: three rows of 50, 20 and 50 units (120 in total) and three
                // columns, a fixed 60-unit picture column and two columns sharing the remaining
                // width equally. The 10-unit horizontal padding is applied before that split.
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 50 },
                        new RowDefinition { Height = 20 },
                        new RowDefinition { Height = 50 },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 60 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };

                // device picture with online indicator
                var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // Spanning rows 0 and 1 gives the picture 70 units of height, next to the name
                // block and the power/signal strip.
                Grid.SetRowSpan(imageLayout, 2);

                var devImage = new Image
                {
                    HeightRequest = 60,
                    Scale = 0.8,
                    Aspect = Aspect.AspectFill,
                };
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
                // With the All flag the bounds (0,0,1,1) are proportional, so the image fills the
                // whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(devImage);

                var onlineDot = new BoxView
                {
                    BackgroundColor = Color.Green,
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center,
                };
                // With the None flag these are absolute units: a 10×10 dot placed 39 units from
                // the left edge at the top. The 5-unit corner radius, half of the size, makes it
                // round.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot is shown only while the item's IsOnline value is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                grid.Children.Add(imageLayout);

                // name and code
                var nameGrid = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 30 },
                        new RowDefinition { Height = 15 },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };
                // The nested grid stacks the name (30 units) above the code (15 units) inside the
                // first 50-unit row of the outer grid.
                Grid.SetRow(nameGrid, 0);
                Grid.SetColumn(nameGrid, 1);

                // Tail truncation keeps a long name on one line so it does not push into the
                // switch column.
                var nameLabel = new Label
                {
                    IsEnabled = false,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameGrid.Children.Add(nameLabel);

                var codeLabel = new Label { FontSize = 13 };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, "ComCode");
                nameGrid.Children.Add(codeLabel);
                grid.Children.Add(nameGrid);

                // switch with busy indicator
                var switchLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(switchLayout, 0);
                Grid.SetColumn(switchLayout, 2);
                // The switch itself is disabled in the next block, so a tap on the switch area
                // reaches this recognizer and the page's Switch_Toggled, not the switch's own
                // toggle.
                var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTap.Tapped += Switch_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);

                var deviceSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = Color.FromHex("#B0C4DE"),
                    OnColor = green,
                };
                // The proportional bounds (1,1,1,1) give the switch the full size of the layout,
                // and End alignment pushes it to the right edge.
                AbsoluteLayout.SetLayoutBounds(deviceSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceSwitch, AbsoluteLayoutFlags.All);
                deviceSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                // The switch is drawn larger on Android (1.4) than on other platforms (1.2).
                deviceSwitch.Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? 1.4 : 1.2;
                switchLayout.Children.Add(deviceSwitch);

                // Same full-size bounds as the switch. The 80-unit left margin shifts the spinner
                // right so it sits over the switch, not over the value text.
                var busyIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(80, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                    Color = green,
                    Scale = 1.2,
                };
                AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
                // Both visibility and spinning follow the item's SwitchDianCi value, so the
                // indicator appears and runs only while that value is true.
                busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "SwitchDianCi");
                busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "SwitchDianCi");
                switchLayout.Children.Add(busyIndicator);
                grid.Children.Add(switchLayout);

                // This shares row 0, column 2 with the switch. The 55-unit right margin keeps the
                // centred value text clear of the switch at the right edge.
                var valueLabel = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = green,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 55, 0),
                };
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                valueLabel.SetBinding(Label.TextProperty, "FullValue2");
                grid.Children.Add(valueLabel);

                // Placed in the 20-unit middle row and aligned to its bottom-right corner, under
                // the switch.
                var timeLabel = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                };
                Grid.SetRow(timeLabel, 1);
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                // power and signal
                var statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };
                // All four children below are placed in the single column and overlap. Their
                // margins and padding keep them apart: the icon sits at the start, the power text
                // begins 25 units in, and the signal icon and text are centred.
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 1);

                var powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-5, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(25, 0),
                };
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerLabel);

                var signalImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 0.7,
                    Margin = new Thickness(0, 0, 30, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0),
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalLabel);
                grid.Children.Add(statusGrid);

                // quantity and timer parameters
                var paramGrid = new Grid
                {
                    ColumnSpacing = 10,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };
                // The parameter row takes the bottom 50 units and spans both star columns. Its
                // five columns alternate Param1, the 定量 label, Param2, the 定时 label and Param3.
                // The Auto columns fit the fixed labels and the star columns share what is left.
                Grid.SetRow(paramGrid, 2);
                Grid.SetColumn(paramGrid, 1);
                Grid.SetColumnSpan(paramGrid, 2);
                // A tap anywhere on the parameter row goes to Modify_TapGestureRecognizer_Tapped
                // with this grid as the sender.
                var modifyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                modifyTap.Tapped += Modify_TapGestureRecognizer_Tapped;
                paramGrid.GestureRecognizers.Add(modifyTap);

                // The bound parameter values are bold and green, and the fixed captions between
                // them are black.
                var param1Label = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = green,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                Grid.SetColumn(param1Label, 0);
                param1Label.SetBinding(Label.TextProperty, "Param1");
                paramGrid.Children.Add(param1Label);

                var quantityLabel = new Label
                {
                    Text = "定量",
                    FontSize = 13,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                Grid.SetColumn(quantityLabel, 1);
                paramGrid.Children.Add(quantityLabel);

                var param2Label = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = green,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                Grid.SetColumn(param2Label, 2);
                param2Label.SetBinding(Label.TextProperty, "Param2");
                paramGrid.Children.Add(param2Label);

                var timerLabel = new Label
                {
                    Text = "定时",
                    TextColor = Color.Black,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                Grid.SetColumn(timerLabel, 3);
                paramGrid.Children.Add(timerLabel);

                var param3Label = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = green,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                Grid.SetColumn(param3Label, 4);
                param3Label.SetBinding(Label.TextProperty, "Param3");
                paramGrid.Children.Add(param3Label);
                grid.Children.Add(paramGrid);

                // The grid is wrapped in a ViewCell, so the template is meant for a ListView-style
                // item source.
                return new ViewCell { View = grid };
            });
        }
    }

}
