/*
 * Builds in code, rather than XAML, the row template for a list of devices. Each row shows the
 * device picture with an online dot, the name and code, a switch with a busy spinner, the last
 * update time, and power and signal status. Every element is bound by property name to the row's
 * item. A tap anywhere on the row goes to the page's Swichground_Tapped handler, and a tap on the
 * switch area goes to DCFSwitch_Toggled.
 */
using AgriIot.Pages.Home.ShuifeiJi.Model;
using AgriIot.Pages.Home.ShuifeiJi.ScaleModel;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// The DataTemplate holds a factory, so this lambda runs once per cell the list creates.
        /// Every cell therefore gets its own views and its own gesture recognizers, each subscribed
        /// to the page's handlers. Bindings are by string name, so an item without a matching
        /// property leaves that element at its default value.
        /// </summary>
        private DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Used for both the switch's on colour and the busy indicator, so the two always
                // match.
                var green = new Color(0.13725490868091583, 0.6745098233222961, 0.21960784494876862, 1d);

                var rowLayout = new StackLayout();
                // Attached to the outer StackLayout, so a tap on the row reaches
                // Swichground_Tapped.
                var rowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                rowTap.Tapped += Swichground_Tapped;
                rowLayout.GestureRecognizers.Add(rowTap);

                var mainGrid = new Grid
                {
                    Padding = new Thickness(10),
                    HeightRequest = 70,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // After 10 units of padding top and bottom, the 70-unit height leaves 50. The 2:1
                // split gives the top row about 33 and the bottom row about 17.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The picture column is a fixed 60 units wide, and the two star columns split the
                // remaining width equally.
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Device picture with online indicator
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // Spans both rows so the picture uses the full inner height beside the text and
                // status columns.
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    HeightRequest = 59,
                    Aspect = Aspect.AspectFill,
                    Scale = 0.8
                };
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView
                {
                    Color = new Color(0.4627451002597809, 0.9333333373069763, 0d, 1d),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With no proportional flags, the rectangle is absolute: the 10x10 dot sits 39
                // units from the left at the top edge, over the picture.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot is hidden unless IsOnline is true; no other colour marks an offline
                // device.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                mainGrid.Children.Add(imageLayout);

                // Name and code
                var nameGrid = new Grid { RowSpacing = 0 };
                Grid.SetRow(nameGrid, 0);
                Grid.SetColumn(nameGrid, 1);
                nameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                nameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var nameLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameGrid.Children.Add(nameLabel);

                var codeLabel = new Label
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, "ComCode");
                nameGrid.Children.Add(codeLabel);
                mainGrid.Children.Add(nameGrid);

                // Switch with busy indicator
                var switchLayout = new AbsoluteLayout { Margin = new Thickness(0, 0, 10, 0) };
                Grid.SetRow(switchLayout, 0);
                Grid.SetColumn(switchLayout, 2);
                // The switch below is disabled and does not take input, so the user's tap is
                // caught by this layout's recognizer and sent to DCFSwitch_Toggled. The switch's
                // shown state changes only when the bound BooleanValue changes.
                var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTap.Tapped += DCFSwitch_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);

                var deviceSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = new Color(0.6901960968971252, 0.7686274647712708, 0.8705882430076599, 1d),
                    OnColor = green
                };
                // With all flags proportional, a width and height of 1 make the switch fill the
                // whole layout.
                AbsoluteLayout.SetLayoutBounds(deviceSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceSwitch, AbsoluteLayoutFlags.All);
                deviceSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                // The switch is enlarged on Android and iOS only; other platforms keep a scale of
                // 1.
                if (Device.RuntimePlatform == Device.Android)
                    deviceSwitch.Scale = 1.4;
                else if (Device.RuntimePlatform == Device.iOS)
                    deviceSwitch.Scale = 1.2;
                switchLayout.Children.Add(deviceSwitch);

                // Gets the same full-area bounds as the switch and is added after it, so it is
                // drawn on top of the switch.
                var busyIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(60, 0, 0, 0),
                    Color = green,
                    Scale = 1.2
                };
                AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
                // Both visibility and spinning follow Switching1, so the spinner shows only while
                // the item's Switching1 is true.
                busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
                busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
                switchLayout.Children.Add(busyIndicator);
                mainGrid.Children.Add(switchLayout);

                // Last update time
                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Sits under the switch, right-aligned in the third column's lower row.
                Grid.SetRow(timeLabel, 1);
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                mainGrid.Children.Add(timeLabel);

                // Power and signal status
                var statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = new Color(0d, 0d, 0d, 0d)
                };
                // Placed under the name in the middle column. All four children share its single
                // cell and are kept apart only by margins: the power text starts 25 units in and
                // the signal text 30 units in.
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 1);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // The negative left margin and half scale pull the power icon toward the column's
                // left edge.
                var powerImage = new Image
                {
                    Margin = new Thickness(-7, 0, 0, 0),
                    Scale = 0.5,
                    HorizontalOptions = LayoutOptions.Start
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
                    Margin = new Thickness(25, 0, 0, 0)
                };
                // No row is set, so the label defaults to row 0, which is the grid's only row.
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerLabel);

                var signalImage = new Image
                {
                    Scale = 0.8,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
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
                    Margin = new Thickness(30, 0, 0, 0)
                };
                // Like the power label, this defaults to row 0, and its centre alignment puts the
                // signal text near the middle of the cell.
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalLabel);
                mainGrid.Children.Add(statusGrid);

                rowLayout.Children.Add(mainGrid);
                // A list template must produce a Cell, so the StackLayout is wrapped in a ViewCell
                // to serve as one.
                return new ViewCell { View = rowLayout };
            });
        }
    }
}
