/*
 * Builds, in code, the list cell for one device row: a two-row, three-column grid with a checkbox
 * spanning both rows on the left, the device name above the com code in the middle, and a name
 * label spanning both rows on the right. The labels take their text from bindings on the cell's
 * binding context. Checkbox changes go to the page's Point_CheckBox_CheckedChanged handler through
 * root.
 */
using AgriIot.Model.VO;
using AgriIot.Pages.Home.ShuifeiJi.Helper;
using AgriIot.Pages.Home.ShuifeiJi.ViewModels;
using AgriIot.Views.DeviceEdition.Toast;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    public partial class AddDRANOROTriggerPage : ContentPage
    {
        private sealed partial class DeviceCellTemplate
        {
            /// <summary>
            /// Each call creates a fresh grid and controls and wraps them in a ViewCell, so every
            /// cell gets its own instances rather than sharing one set of controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The checkbox column is fixed at 40 units, and both remaining columns are Star,
                // so they split the rest of the width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var checkBox = new CheckBox
                {
                    IsChecked = false,
                    Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1.0,
                    Color = Color.FromRgb(50, 172, 56)
                };
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                Grid.SetRowSpan(checkBox, 2);
                // Creating this delegate dereferences root, so root must be assigned before this
                // method runs or a NullReferenceException is thrown.
                checkBox.CheckedChanged += root.Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                var deviceNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // These bindings resolve against the cell's BindingContext, so the bound item
                // needs DeviceName, DeviceComCode and Name properties.
                deviceNameLabel.SetBinding(Label.TextProperty, new Binding("DeviceName"));
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                grid.Children.Add(deviceNameLabel);

                var comCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                comCodeLabel.SetBinding(Label.TextProperty, new Binding("DeviceComCode"));
                Grid.SetRow(comCodeLabel, 1);
                Grid.SetColumn(comCodeLabel, 1);
                grid.Children.Add(comCodeLabel);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                Grid.SetRowSpan(nameLabel, 2);
                grid.Children.Add(nameLabel);

                return new ViewCell
                {
                    View = grid
                };
            }
        }

        private sealed partial class ItemCellTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Holds the owning page instance.
            /// </summary>
            internal AddDRANOROTriggerPage root;
        }
    }
}
