/*
 * Shows one RemoteDevice as the page's binding context and lets the user flip its Switching1 flag,
 * then passes a value for the new state to ModbusApi.GetProtocol. CreateDeviceCell builds a list
 * cell in code whose views bind by property name to device fields. The cell's tap recognizer
 * routes to the same handler that flips the flag, so the activity indicator bound to Switching1
 * follows each tap. ConvertToHex is a standalone helper that renders bytes as spaced uppercase hex
 * text.
 */
using AgriIot.Api.Implements;
using AgriIot.Enums;
using AgriIot.Model;
using System.Diagnostics;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// The device instance handed in by the caller. The page uses this same reference as its
        /// binding context, and the toggle handler changes it directly, so its bindings see those
        /// changes.
        /// </summary>
        private readonly RemoteDevice Model;

        public DeviceControlPage(RemoteDevice RDevice)
        {
            Model = RDevice;

            InitializeComponent();
            // Set after InitializeComponent so bindings declared in the XAML resolve against the
            // device passed in.
            this.BindingContext = Model;
        }

        /// <summary>
        /// Formats each byte as two uppercase hex digits followed by a space. For example, {0x01,
        /// 0xAB} gives "01 AB " with a trailing space. An empty array gives "", and a null array
        /// throws when Length is read.
        /// </summary>
        public static string ConvertToHex(byte[] byteDatas)
        {
            string strHex = "";
            byte[] arrB = byteDatas;
            int iLen = arrB.Length;
            for (int i = 0; i < iLen; i++)
            {
                byte b = arrB[i];
                int intB = b;
                string hex = intB.ToString("X2");
                strHex += hex + " ";
            }
            return strHex;
        }

        /// <summary>
        /// Runs on the switch's Toggled event and also on taps, through the recognizer attached in
        /// CreateDeviceCell. Each call inverts Switching1 exactly once, so two events for one user
        /// action cancel each other out. Being async void, it returns to the event source at the
        /// first await.
        /// </summary>
        private async void DampyaliFankuiSwitch_Toggled(object sender, System.EventArgs e)
        {
            //取反状态（IsOn的get或IsToggled的set都会触发此事件，所以要进行判断）
            Model.Switching1 = !Model.Switching1;
            Debug.WriteLine("状态：" + Model.Switching1);
            string HexValue;
            #region 构造通信指令
            //=================================01 05 00 00 FF 00 8C 3A==========================
            if (Model.Switching1)
            {
                // The flag is flipped before this await, so the branch chosen matches the state
                // just entered. The two branches differ only in the last argument passed.
                HexValue = await ModbusApi.GetProtocol("127.0.0.1", 502, 1005, 0x0000ff00);

            }
            //=================================01 05 00 00 00 00 CD CA==========================
            else
            {
                HexValue = await ModbusApi.GetProtocol("127.0.0.1", 502, 1005, 000000000);

            }
            #endregion
        }

        /// <summary>
        /// Lays out two rows, 50 and 20 tall, and three columns: a fixed 60-wide image column and
        /// two equal star columns. Every view binds by property name against the cell's binding
        /// context, so the bound item must expose those names, otherwise the view keeps its
        /// default.
        /// </summary>
        private ViewCell CreateDeviceCell()
        {
            Color greenColor = Color.FromHex("#23AC38");

            Grid cellGrid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0
            };
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            AbsoluteLayout imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 0);
            // The device image and its status dot span both rows of the first column.
            Grid.SetRowSpan(imageLayout, 2);

            Image devImage = new Image
            {
                HeightRequest = 60,
                Scale = 0.8,
                Aspect = Aspect.AspectFill
            };
            // Proportional bounds of (0,0,1,1) with All flags make the image fill the whole
            // AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
            devImage.SetBinding(Image.SourceProperty, "DevImage");
            imageLayout.Children.Add(devImage);

            BoxView onlineDot = new BoxView
            {
                BackgroundColor = Color.Green,
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = new CornerRadius(5),
                VerticalOptions = LayoutOptions.Center
            };
            // With flags None these are absolute units: a 10x10 dot at x 39 on the top edge.
            // Corner radius 5 on a 10-unit box draws it as a circle.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            imageLayout.Children.Add(onlineDot);
            cellGrid.Children.Add(imageLayout);

            Grid titleGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(titleGrid, 0);
            Grid.SetColumn(titleGrid, 1);
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 15 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Label nameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            titleGrid.Children.Add(nameLabel);

            Label codeLabel = new Label { FontSize = 13 };
            Grid.SetRow(codeLabel, 1);
            Grid.SetColumn(codeLabel, 0);
            codeLabel.SetBinding(Label.TextProperty, "ComCode");
            titleGrid.Children.Add(codeLabel);
            cellGrid.Children.Add(titleGrid);

            AbsoluteLayout switchLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(switchLayout, 0);
            Grid.SetColumn(switchLayout, 2);
            // The recognizer sits on the layout rather than the switch, because the switch is
            // disabled below. Taps on this area are what reach the toggle handler.
            TapGestureRecognizer switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            switchTap.Tapped += DampyaliFankuiSwitch_Toggled;
            switchLayout.GestureRecognizers.Add(switchTap);

            // Disabled so it cannot be flipped by hand; its shown state comes only from the
            // BooleanValue binding.
            Xamarin.Forms.Switch deviceSwitch = new Xamarin.Forms.Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = greenColor
            };
            // Proportional size 1x1 makes the switch fill the layout, so the position values have
            // no visible effect.
            AbsoluteLayout.SetLayoutBounds(deviceSwitch, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deviceSwitch, AbsoluteLayoutFlags.All);
            deviceSwitch.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "BooleanValue");
            // Scales the switch up per platform; platforms other than Android and iOS keep scale
            // 1.
            if (Device.RuntimePlatform == Device.Android)
            {
                deviceSwitch.Scale = 1.4;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                deviceSwitch.Scale = 1.2;
            }
            switchLayout.Children.Add(deviceSwitch);

            ActivityIndicator switchingIndicator = new ActivityIndicator
            {
                Margin = new Thickness(80, 0, 0, 0),
                BackgroundColor = new Color(0, 0, 0, 0),
                Color = greenColor,
                Scale = 1.2
            };
            // Same full-size bounds as the switch; the 80-unit left margin moves the spinner to
            // one side of it.
            AbsoluteLayout.SetLayoutBounds(switchingIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(switchingIndicator, AbsoluteLayoutFlags.All);
            // Visibility and running state both follow Switching1, the flag the handler inverts,
            // so the spinner shows only while that flag is true.
            switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
            switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
            switchLayout.Children.Add(switchingIndicator);
            cellGrid.Children.Add(switchLayout);

            Label valueLabel = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = greenColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 55, 0)
            };
            Grid.SetRow(valueLabel, 0);
            // Shares row 0, column 2 with the switch layout; the 55-unit right margin keeps the
            // text clear of the switch.
            Grid.SetColumn(valueLabel, 2);
            valueLabel.SetBinding(Label.TextProperty, "FullValue2");
            cellGrid.Children.Add(valueLabel);

            Label updateTimeLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            // The bottom row of the last column holds the update time, aligned to the end.
            Grid.SetRow(updateTimeLabel, 1);
            Grid.SetColumn(updateTimeLabel, 2);
            updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            cellGrid.Children.Add(updateTimeLabel);

            Grid statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            // The bottom row of the middle column holds a one-cell grid in which all four status
            // views overlap and are separated only by margins and padding.
            Grid.SetRow(statusGrid, 1);
            Grid.SetColumn(statusGrid, 1);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image powerImage = new Image
            {
                Scale = 0.5,
                Margin = new Thickness(-5, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(powerImage, 0);
            Grid.SetColumn(powerImage, 0);
            powerImage.SetBinding(Image.SourceProperty, "PowerImage");
            statusGrid.Children.Add(powerImage);

            Label powerLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(25, 0)
            };
            // No row is set, so the label takes the default row 0 and overlaps the power image.
            // The 25-unit padding pushes its text past the icon.
            Grid.SetColumn(powerLabel, 0);
            powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
            statusGrid.Children.Add(powerLabel);

            Image signalImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 0.7,
                Margin = new Thickness(0, 0, 30, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // The signal icon is centred in the same cell, with a 30-unit right margin offsetting
            // it from its label.
            Grid.SetRow(signalImage, 0);
            Grid.SetColumn(signalImage, 0);
            signalImage.SetBinding(Image.SourceProperty, "SignalImage");
            statusGrid.Children.Add(signalImage);

            Label signalLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0)
            };
            // Like the power label, this takes row 0 by default and is centred, with a 10-unit
            // margin on each side.
            Grid.SetColumn(signalLabel, 0);
            signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
            statusGrid.Children.Add(signalLabel);
            cellGrid.Children.Add(statusGrid);

            // Wrapping the grid in a ViewCell lets it serve as the cell for a list row.
            return new ViewCell { View = cellGrid };
        }
    }
}
