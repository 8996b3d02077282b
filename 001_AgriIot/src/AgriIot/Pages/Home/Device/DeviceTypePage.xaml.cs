/*
 * Builds the row layout for a device list: a factory returns a DataTemplate whose lambda creates a
 * fresh ViewCell for each item. Each cell binds by property name to the item's picture, online
 * flag, name, code, on/off value, switching flag, update time, and power and signal image and
 * text. Taps on the whole row go to Swichground_Tapped. Taps on the switch area go to
 * Switch_Toggled. Because the Switch itself is disabled, toggling only happens through that
 * handler and the bound BooleanValue.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;
using AgriIot.Common;
using AgriIot.Models;
using ClassifySvc;
using GalaSoft.MvvmLight.Messaging;
using AgriIot.Pages.Mine;
using IOTPlatform.Pages.Home.Device;
using IOTPlatform.Pages.Home.Groups;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Timer = System.Timers.Timer;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        private DataTemplate CreateDeviceItemTemplate()
        {
            // The lambda runs once per cell the list realizes, so every view and gesture
            // recognizer below is new for each row and never shared between cells.
            return new DataTemplate(() =>
            {
                // Green is reused as the switch's on colour and the spinner colour.
                var greenColor = Color.FromRgb(35, 172, 56);

                // The recognizer is attached to the outer StackLayout at the end of the template,
                // so its Tapped sender is that layout, and its BindingContext is the row's item.
                var itemTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                itemTap.Tapped += Swichground_Tapped;

                // Layout is two rows and three columns. Column 0 holds the picture, column 1 the
                // name/code and power/signal, and column 2 the switch and update time. With 10
                // padding, a row is 40+20+20 = 80 units tall.
                var itemGrid = new Grid
                {
                    Padding = new Thickness(10),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The top row holds the name/code and the switch.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                // The bottom row holds power/signal and the update time.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                // The fixed 60-wide column fits the 59-high picture; the two star columns split
                // the remaining width equally.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Device picture with online indicator
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // Spanning both rows lets the picture use the full 60 units of item height.
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    HeightRequest = 59,
                    Aspect = Aspect.AspectFill,
                    Scale = 0.8
                };
                // Proportional bounds (0,0,1,1) with the All flag make the image fill the whole
                // AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView
                {
                    Color = Color.FromRgb(118, 238, 0),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With the None flag these bounds are absolute units: a 10x10 dot at x=39, y=0, so
                // it sits over the picture's upper-right area.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot is shown only while the item's IsOnline is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                itemGrid.Children.Add(imageLayout);

                // Name and code
                var titleGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    RowSpacing = 0
                };
                Grid.SetRow(titleGrid, 0);
                Grid.SetColumn(titleGrid, 1);
                // Two equal star rows stack the name above the code within the top 40-unit row.
                titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                titleGrid.Children.Add(nameLabel);

                // The code label has no text colour set, so it uses the platform default.
                var codeLabel = new Label
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, "ComCode");
                titleGrid.Children.Add(codeLabel);
                itemGrid.Children.Add(titleGrid);

                var hiddenNameLabel = new Label
                {
                    IsEnabled = false,
                    IsVisible = false,
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(hiddenNameLabel, 0);
                Grid.SetColumn(hiddenNameLabel, 1);
                hiddenNameLabel.SetBinding(Label.TextProperty, "Name");
                itemGrid.Children.Add(hiddenNameLabel);

                // Switch state
                var switchLayout = new AbsoluteLayout
                {
                    Margin = new Thickness(0, 0, 10, 0)
                };
                // The switch area occupies the top row of the right-hand column.
                Grid.SetRow(switchLayout, 0);
                Grid.SetColumn(switchLayout, 2);
                // The tap is on the container, not the Switch. The Switch is disabled and does not
                // handle touches itself, so taps on its area reach this recognizer.
                var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTap.Tapped += Switch_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);

                var deviceSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = Color.FromRgb(176, 196, 222),
                    OnColor = greenColor
                };
                // Proportional bounds (1,1,1,1) give the Switch the full layout size;
                // HorizontalOptions.End then pushes it to the right edge.
                AbsoluteLayout.SetLayoutBounds(deviceSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceSwitch, AbsoluteLayoutFlags.All);
                // The displayed state follows BooleanValue only, so the switch changes when the
                // item's value changes, not when the user touches it.
                deviceSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                // Android gets a 1.4 scale and iOS 1.2; on any other platform the switch keeps its
                // default scale of 1.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    deviceSwitch.Scale = 1.4;
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    deviceSwitch.Scale = 1.2;
                }
                switchLayout.Children.Add(deviceSwitch);

                // The 60-unit left margin shifts the spinner right within the same area the switch
                // uses.
                var switchingIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(60, 0, 0, 0),
                    Color = greenColor,
                    Scale = 1.2
                };
                AbsoluteLayout.SetLayoutBounds(switchingIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(switchingIndicator, AbsoluteLayoutFlags.All);
                // Visibility and IsRunning are both bound to Switching1, so the spinner shows and
                // animates only while that flag is true.
                switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
                switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
                switchLayout.Children.Add(switchingIndicator);
                itemGrid.Children.Add(switchLayout);

                // Last update time
                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The update time goes under the switch, right-aligned in the bottom row.
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                itemGrid.Children.Add(updateTimeLabel);

                // Power and signal
                var statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Transparent
                };
                // Power and signal share the bottom row of the middle column.
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 1);
                // The status grid has one cell. All four power/signal views are placed in it and
                // kept apart only by alignment and margins.
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The power icon is start-aligned, and the -7 left margin offsets the blank space
                // left by scaling it to 0.5.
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

                // The 25-unit left margin places the power text just right of the power icon. The
                // row defaults to 0.
                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25, 0, 0, 0)
                };
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerLabel);

                // The signal icon is centred in the same cell, giving the second group a position
                // independent of the power group.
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

                // The 30-unit left margin shifts the centred signal text to the right of the
                // centred signal icon.
                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(30, 0, 0, 0)
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalLabel);
                itemGrid.Children.Add(statusGrid);

                // Wrapping the grid in a StackLayout gives the row-wide tap recognizer a single
                // container covering the whole item. The tap is attached to the wrapper rather
                // than to itemGrid.
                var itemLayout = new StackLayout();
                itemLayout.GestureRecognizers.Add(itemTap);
                itemLayout.Children.Add(itemGrid);

                // ViewCell is the cell type ListView expects from an item template; its
                // BindingContext flows down to every binding above.
                return new ViewCell { View = itemLayout };
            });
        }
    }
}
