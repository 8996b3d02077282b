/*
 * Builds and handles one row of a damp-control device list. CreateDeviceCell assembles a ViewCell
 * in code, and every value it shows comes from binding paths resolved against the cell's
 * BindingContext. Tapping the switch area does not toggle the switch directly; it broadcasts a
 * ControlPanelSwitchMessage through the MvvmLight default messenger. Tapping the limits row pushes
 * a ModifyDampControlPage onto the app's navigation stack.
 */
using AgriIot.AppTools;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DampControlTemplatePage : ContentPage
    {
        public DampControlTemplatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the Text of the page's ComCode and Name elements rather than anything from the
        /// sender or the tapped cell, and fixes Channel at 1. Messenger.Default delivers the
        /// message to any recipient registered for ControlPanelSwitchMessage. If none is
        /// registered, nothing happens.
        /// </summary>
        private void Switch_Toggled(object sender, System.EventArgs e)
        {
            var message = new ControlPanelSwitchMessage
            {
                ComCode = ComCode.Text,
                Name = Name.Text,
                Channel = 1
            };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// PushAsync is not awaited, so this handler returns before navigation completes. Any
        /// exception from the push is not observed here.
        /// </summary>
        private void Modify_TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            App.NavigationPage.PushAsync(new ModifyDampControlPage(DevModel, PageName.DampControl));
        }

        /// <summary>
        /// Rows are sized by star weights 1, 0.3 and 1, so a 230-unit-high cell gives rows of 100,
        /// 30 and 100. The first column is fixed at 60 and the other two split the remaining width
        /// equally. With a 360-unit width, 20 goes to padding and 60 to the first column, leaving
        /// 140 for each of the other two columns. Bindings use property paths only, so any property
        /// missing from the BindingContext leaves that view at its default value.
        /// </summary>
        private ViewCell CreateDeviceCell()
        {
            var themeColor = Color.FromHex("#23AC38");

            var rootGrid = new Grid
            {
                Padding = new Thickness(10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Device picture with online indicator
            var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 0);
            // Spans rows 0 and 1, so the picture sits beside both the name block and the
            // power/signal strip.
            Grid.SetRowSpan(imageLayout, 2);

            var devImage = new Image
            {
                HeightRequest = 60,
                Scale = 0.8,
                Aspect = Aspect.AspectFill
            };
            devImage.SetBinding(Image.SourceProperty, "DevImage");
            imageLayout.Children.Add(devImage);

            var onlineDot = new BoxView
            {
                BackgroundColor = Color.Green,
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = new CornerRadius(5),
                VerticalOptions = LayoutOptions.Center
            };
            // With AbsoluteLayoutFlags.None these bounds are absolute units. The dot is 10 by 10
            // and sits 39 units from the left at the top. The Color property, not BackgroundColor,
            // fills the rounded shape.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            imageLayout.Children.Add(onlineDot);
            rootGrid.Children.Add(imageLayout);

            // Name and code
            var nameGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(nameGrid, 0);
            Grid.SetColumn(nameGrid, 1);
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

            var nameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameGrid.Children.Add(nameLabel);

            var comCodeLabel = new Label { FontSize = 13 };
            Grid.SetRow(comCodeLabel, 1);
            Grid.SetColumn(comCodeLabel, 0);
            comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
            nameGrid.Children.Add(comCodeLabel);
            rootGrid.Children.Add(nameGrid);

            // Switch with busy indicator
            var switchLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
            // Shares row 0, column 2 with valueGrid, so the switch and the readings overlap in the
            // same cell.
            Grid.SetRow(switchLayout, 0);
            Grid.SetColumn(switchLayout, 2);
            // The tap is attached to the surrounding layout because the switch itself is disabled
            // and never takes input. Its IsToggled binding only reflects BooleanValue.
            var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            switchTap.Tapped += Switch_Toggled;
            switchLayout.GestureRecognizers.Add(switchTap);

            var stateSwitch = new Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = themeColor
            };
            // Proportional bounds (1, 1, 1, 1) with AbsoluteLayoutFlags.All make the switch fill
            // the whole layout. HorizontalOptions.End then pushes it to the right edge.
            AbsoluteLayout.SetLayoutBounds(stateSwitch, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stateSwitch, AbsoluteLayoutFlags.All);
            stateSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            // Only Android and iOS are enlarged. Any other platform keeps a scale of 1.
            if (Device.RuntimePlatform == Device.Android)
                stateSwitch.Scale = 1.4;
            else if (Device.RuntimePlatform == Device.iOS)
                stateSwitch.Scale = 1.2;
            switchLayout.Children.Add(stateSwitch);

            var switchIndicator = new ActivityIndicator
            {
                Margin = new Thickness(80, 0, 0, 0),
                BackgroundColor = new Color(0, 0, 0, 0),
                Color = themeColor,
                Scale = 1.2
            };
            // Uses the same full-size bounds as the switch. The 80-unit left margin moves the
            // spinner past the readings text.
            AbsoluteLayout.SetLayoutBounds(switchIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(switchIndicator, AbsoluteLayoutFlags.All);
            // Visibility and running state both follow SwitchDianCi, so the spinner is hidden
            // whenever it is not spinning.
            switchIndicator.SetBinding(VisualElement.IsVisibleProperty, "SwitchDianCi");
            switchIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "SwitchDianCi");
            switchLayout.Children.Add(switchIndicator);
            rootGrid.Children.Add(switchLayout);

            // Current readings
            var valueGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(valueGrid, 0);
            Grid.SetColumn(valueGrid, 2);
            valueGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            valueGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var valueSpan = new Span
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            valueSpan.SetBinding(Span.TextProperty, "Value3");
            var unitSpan = new Span
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            unitSpan.SetBinding(Span.TextProperty, "Unit3");
            // The two spans render back to back with no separator. For example, Value3 "23.5" and
            // Unit3 "%" display as "23.5%", with the unit in a smaller font.
            var valueText = new FormattedString();
            valueText.Spans.Add(valueSpan);
            valueText.Spans.Add(unitSpan);

            var valueLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = themeColor,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = valueText
            };
            Grid.SetRow(valueLabel, 0);
            Grid.SetColumn(valueLabel, 0);
            valueGrid.Children.Add(valueLabel);

            var fullValueLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(fullValueLabel, 1);
            Grid.SetColumn(fullValueLabel, 0);
            fullValueLabel.SetBinding(Label.TextProperty, "FullValue2");
            valueGrid.Children.Add(fullValueLabel);
            rootGrid.Children.Add(valueGrid);

            // Update time
            var updateTimeLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            // Row 1 is the 0.3-weight strip. End alignment pins the time to the bottom-right of
            // column 2.
            Grid.SetRow(updateTimeLabel, 1);
            Grid.SetColumn(updateTimeLabel, 2);
            updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            rootGrid.Children.Add(updateTimeLabel);

            // Power and signal
            var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(statusGrid, 1);
            Grid.SetColumn(statusGrid, 1);
            // The strip has a single column, and all four children land in row 0, column 0. They
            // are kept apart only by alignment, margins and padding: the power image sits at the
            // start, its label is padded 25 from the left, and the signal image is centred with a
            // 30-unit right margin.
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var powerImage = new Image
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

            var powerLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(25, 0)
            };
            // No Grid.SetRow is called here, so the label takes the default row 0, on top of
            // powerImage.
            Grid.SetColumn(powerLabel, 0);
            powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
            statusGrid.Children.Add(powerLabel);

            var signalImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 0.7,
                Margin = new Thickness(0, 0, 30, 0),
                VerticalOptions = LayoutOptions.Center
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
                Margin = new Thickness(10, 0)
            };
            // This label is also left in the default row 0, and centring puts it over the signal
            // image.
            Grid.SetColumn(signalLabel, 0);
            signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
            statusGrid.Children.Add(signalLabel);
            rootGrid.Children.Add(statusGrid);

            // Limits
            var limitGrid = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 0
            };
            Grid.SetRow(limitGrid, 2);
            Grid.SetColumn(limitGrid, 1);
            // Spans columns 1 and 2 in the bottom row. The 60-unit picture column to its left
            // stays empty in this row.
            Grid.SetColumnSpan(limitGrid, 2);
            // The three star columns share the leftover width equally and hold the bound values.
            // The two Auto columns shrink to fit the fixed captions between them.
            limitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            limitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            limitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            limitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            limitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var modifyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            modifyTap.Tapped += Modify_TapGestureRecognizer_Tapped;
            // The recognizer sits on the whole grid, so a tap anywhere in the limits row opens the
            // modify page.
            limitGrid.GestureRecognizers.Add(modifyTap);

            var param1Label = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The visual order is Param1, caption, Param3, caption, Param2 across columns 0 to 4,
            // not numeric order.
            Grid.SetColumn(param1Label, 0);
            param1Label.SetBinding(Label.TextProperty, "Param1");
            limitGrid.Children.Add(param1Label);

            var upperLabel = new Label
            {
                Text = "上限",
                FontSize = 13,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(upperLabel, 1);
            limitGrid.Children.Add(upperLabel);

            var param3Label = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(param3Label, 2);
            param3Label.SetBinding(Label.TextProperty, "Param3");
            limitGrid.Children.Add(param3Label);

            var lowerLabel = new Label
            {
                Text = "下限",
                TextColor = Color.Black,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lowerLabel, 3);
            limitGrid.Children.Add(lowerLabel);

            var param2Label = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(param2Label, 4);
            param2Label.SetBinding(Label.TextProperty, "Param2");
            limitGrid.Children.Add(param2Label);
            rootGrid.Children.Add(limitGrid);

            // A new ViewCell and view tree are built on every call, so nothing is shared between
            // rows except the page-level tap handlers.
            return new ViewCell { View = rootGrid };
        }
    }
}
