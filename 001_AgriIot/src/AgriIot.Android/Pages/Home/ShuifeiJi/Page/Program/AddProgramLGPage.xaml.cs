/*
 * Builds the row template for a list of points: every row is a two-row, three-column grid with a
 * checkbox, the item's device name and code stacked together, and its name beside them. Each label
 * takes its text by binding to the row's item, while the checkbox reports changes through an event
 * handler instead of a binding.
 */
using AgriIot.Common;
using AgriIot.Common.Entitys;
using AgriIot.Models.Entitys;
using AgriIot.Models.Entitys.Devices;
using AgriIot.Serve;
using AgriIot.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramLGPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// The property is expression-bodied, so every read returns a new DataTemplate, and its
        /// factory runs once for each cell the list creates.
        /// </summary>
        private DataTemplate PointItemTemplate => new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The checkbox gets a fixed 40-unit column, and the two text columns split the
            // remaining width equally.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The checked state is not bound to the item, so each new cell starts unchecked; on
            // iOS the box is scaled by 1.2.
            var checkBox = new CheckBox
            {
                IsChecked = false,
                Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
                Color = Color.FromRgb(50, 172, 56)
            };
            // The checkbox inherits the cell's binding context, so the handler can reach the row's
            // item through the sender.
            checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            Grid.SetRowSpan(checkBox, 2);
            grid.Children.Add(checkBox);

            var deviceNameLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Binding paths resolve against the row item's properties by name.
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            Grid.SetRow(deviceNameLabel, 0);
            Grid.SetColumn(deviceNameLabel, 1);
            grid.Children.Add(deviceNameLabel);

            var deviceCodeLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
            Grid.SetRow(deviceCodeLabel, 1);
            Grid.SetColumn(deviceCodeLabel, 1);
            grid.Children.Add(deviceCodeLabel);

            var nameLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            // Spanning both rows centres the name vertically against the two stacked labels.
            Grid.SetRowSpan(nameLabel, 2);
            grid.Children.Add(nameLabel);

            return new ViewCell { View = grid };
        });
    }
}
