/*
 * Builds the row templates for a list of device attributes on a pump and valve settings page. Each
 * template returns a four-column ViewCell whose labels bind by name to properties of the bound
 * item. Switch rows show a read-only switch with a busy spinner over it, and they send taps to
 * Switch_Tapped. Value rows show a formatted value instead.
 */
using System.Collections.Generic;
using System.Net.Http;
using AgriIot.Pages.Home.ShuifeiJi.Mode;
using AgriIot.Pages.Home.ShuifeiJi.View;
using AgriIot.Services;
using AgriIot.Utils;
using AgriIot.Utils.Services;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    public partial class BengFangSetingPage : ContentPage
    {
        /// <summary>
        /// 水泵开关数据
        /// </summary>
        public readonly List<DeviceAttribute> SetData;

        public BengFangSetingPage()
        {
            // Loads the XAML half of this partial class, so any element named in XAML is only
            // usable after this call.
            InitializeComponent();
        }

        /// <summary>
        /// 开关列表项模板
        /// </summary>
        private DataTemplate CreateSwitchItemTemplate()
        {
            // The factory runs once per cell the list creates, so every row gets its own grid,
            // gesture recognizer and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    RowSpacing = 0
                };
                // The 140 and 10 unit columns are fixed, and the two star columns split what is
                // left equally. On a 400 unit row, 20 goes to padding and 150 to the fixed
                // columns, leaving 115 for each star column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // The transparent layout is the tap target for the switch cell. The switch inside
                // it is disabled, so a touch cannot flip it and its state comes only from the
                // BooleanValue binding.
                var switchLayout = new AbsoluteLayout { BackgroundColor = new Color(0, 0, 0, 0) };
                Grid.SetColumn(switchLayout, 1);
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The handler is attached inside the factory, so every recycled or newly built
                // cell routes its taps to the same page method.
                tap.Tapped += Switch_Tapped;
                switchLayout.GestureRecognizers.Add(tap);

                var valueSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.Center,
                    ThumbColor = Color.FromHex("#B0C4DE"),
                    OnColor = Color.FromHex("#23AC38"),
                    Scale = 1.3
                };
                // With all flags proportional, a width and height of 1 make the switch fill the
                // whole layout, so the position values have no effect.
                AbsoluteLayout.SetLayoutBounds(valueSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(valueSwitch, AbsoluteLayoutFlags.All);
                valueSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                switchLayout.Children.Add(valueSwitch);

                // The spinner shares the switch's bounds and is added after it, so it draws on
                // top. The 30 unit left margin shifts it off the switch's centre. Its background
                // is transparent on iOS and Android and left at the default elsewhere.
                var busyIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(30, 0, 0, 0),
                    Color = Color.FromHex("#23AC38"),
                    BackgroundColor = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                        ? new Color(0, 0, 0, 0)
                        : Color.Default
                };
                AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
                // Both visibility and animation follow Switching1, so the spinner shows and runs
                // only while that flag is true.
                busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
                busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
                switchLayout.Children.Add(busyIndicator);
                grid.Children.Add(switchLayout);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                var arrowImage = new Image
                {
                    Source = "arrow_right.png",
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                // The StyleId tags this cell as a switch row, which the value-row cell does not
                // carry.
                return new ViewCell { View = grid, StyleId = "SwitchView" };
            });
        }

        /// <summary>
        /// 数值列表项模板
        /// </summary>
        private DataTemplate CreateValueItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#23AC38"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(valueLabel, 1);
                // Shows FullValue in bold green and centred in the second column, where the switch
                // row puts its switch.
                valueLabel.SetBinding(Label.TextProperty, "FullValue");
                grid.Children.Add(valueLabel);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                var arrowImage = new Image
                {
                    Source = "arrow_right.png",
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                // It matches the switch row's column layout, so switch rows and value rows line up
                // in the same list.
                return new ViewCell { View = grid };
            });
        }
    }
}
