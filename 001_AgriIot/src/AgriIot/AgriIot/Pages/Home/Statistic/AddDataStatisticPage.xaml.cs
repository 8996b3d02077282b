/*
 * Builds, in code, the cell layouts for the statistic page's item lists. The two template
 * properties wrap the factory methods, so a list calls CreateDeviceCell or CreateNameCell for each
 * cell it creates. Each cell gets its own controls, bound to the item's DeviceName, DeviceComCode
 * and Name properties. The device cell adds an unbound check box tinted with the shared colour,
 * and the name cell shows only the Name text.
 */
using AgriIot.Models;
using AgriIot.Services.Device;
using AgriIot.Services.PMIS;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDataStatisticPage : ContentPage {

        /// <summary>
        /// Shared tint applied to every device-cell check box in CreateDeviceCell.
        /// </summary>
        private static readonly Color CheckBoxColor = Color.FromRgb(0x32, 0xAC, 0x38);

        /// <summary>
        /// The property is expression-bodied, so each read returns a new DataTemplate. The factory
        /// delegate then runs per cell, and rows never share control instances.
        /// </summary>
        private static DataTemplate DeviceItemTemplate => new DataTemplate(CreateDeviceCell);

        private static DataTemplate NameItemTemplate => new DataTemplate(CreateNameCell);

        private static ViewCell CreateDeviceCell() {
            var grid = new Grid {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Two equal star rows stack the name above the com code in column 1, while the check
            // box and the Name label span both rows.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // A fixed 40-unit column holds the check box, and the two star columns split the
            // remaining width equally.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var checkBox = new CheckBox {
                IsChecked = false,
                Color = CheckBoxColor
            };
            // Only Android and iOS set Scale here, and other platforms keep the default.
            if (Device.RuntimePlatform == Device.Android) {
                checkBox.Scale = 1;
            } else if (Device.RuntimePlatform == Device.iOS) {
                checkBox.Scale = 1.2;
            }
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            Grid.SetRowSpan(checkBox, 2);
            grid.Children.Add(checkBox);

            var deviceNameLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Binding paths are strings resolved against each item's BindingContext, so a renamed
            // model property leaves the label blank without raising an error.
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            Grid.SetRow(deviceNameLabel, 0);
            Grid.SetColumn(deviceNameLabel, 1);
            grid.Children.Add(deviceNameLabel);

            var deviceComCodeLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            deviceComCodeLabel.SetBinding(Label.TextProperty, "DeviceComCode");
            Grid.SetRow(deviceComCodeLabel, 1);
            Grid.SetColumn(deviceComCodeLabel, 1);
            grid.Children.Add(deviceComCodeLabel);

            var nameLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            Grid.SetRowSpan(nameLabel, 2);
            grid.Children.Add(nameLabel);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// A single centred label bound to Name, with its StyleId set to "lbl_name".
        /// </summary>
        private static ViewCell CreateNameCell() {
            var lbl_name = new Label {
                StyleId = "lbl_name",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            lbl_name.SetBinding(Label.TextProperty, "Name");
            return new ViewCell { View = lbl_name };
        }
    }
}
