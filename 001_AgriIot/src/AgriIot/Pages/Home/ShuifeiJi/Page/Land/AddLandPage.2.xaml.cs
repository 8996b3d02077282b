/*
 * Builds the row layout for a device list. Each row is a two-row, three-column grid: a checkbox on
 * the left spanning both rows, the device name above the device code in the middle, and a Name
 * value centred on the right. The labels take their text from the row item's properties through
 * bindings. The checkbox reports changes to Point_CheckBox_CheckedChanged on this page.
 */
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    /// <summary>
    /// 添加地块页面
    /// </summary>
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// 设备列表项
        /// </summary>
        private ViewCell CreatePointCell()
        {
            // Zero spacing lets the cells touch.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The first column is a fixed 40 units for the checkbox. The two star columns split
            // the remaining width equally, so on a 360-unit row each gets 160.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var checkBox = new CheckBox
            {
                IsChecked = false,
                Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
                Color = Color.FromRgb(50, 172, 56)
            };
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            // Spanning both rows centres the checkbox vertically beside the two stacked labels.
            Grid.SetRowSpan(checkBox, 2);
            // The sender's BindingContext is the row item, inherited from the cell.
            checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
            grid.Children.Add(checkBox);

            var deviceNameLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(deviceNameLabel, 0);
            Grid.SetColumn(deviceNameLabel, 1);
            // Binding paths are strings resolved at runtime, so a misspelled or absent property
            // leaves the label blank instead of throwing.
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            grid.Children.Add(deviceNameLabel);

            var deviceCodeLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(deviceCodeLabel, 1);
            Grid.SetColumn(deviceCodeLabel, 1);
            deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
            grid.Children.Add(deviceCodeLabel);

            var nameLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            Grid.SetRowSpan(nameLabel, 2);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            // Each call returns a new cell, so every row gets its own controls and handler
            // subscription.
            return new ViewCell { View = grid };
        }
    }
}
