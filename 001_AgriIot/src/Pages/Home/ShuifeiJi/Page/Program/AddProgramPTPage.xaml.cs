/*
 * Builds one list row for device items: a checkbox on the left, the device name stacked over its
 * code in the middle, and a centred name on the right. Each label gets its text from a property of
 * the row's bound item. Every checkbox reports changes to the Point_CheckBox_CheckedChanged
 * handler on root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Security.Cryptography;
using AgriIot.Models;
using AgriIot.Serve;
using Xamarin.Essentials;
using Microsoft.AspNetCore.SignalR.Client;
namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        private sealed partial class wq
        {
            /// <summary>
            /// Each call creates new controls, so every row gets its own checkbox and labels. The
            /// string bindings are resolved by property name against the item that becomes the
            /// cell's BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell viewCell = new ViewCell();

                Grid grid = new Grid();
                grid.ColumnSpacing = 0d;
                grid.RowSpacing = 0d;
                // Two equal star rows give the device name and code each half of the cell height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // A fixed 40-unit column holds the checkbox, and the two star columns split the
                // remaining width evenly.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                CheckBox checkBox = new CheckBox();
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                Grid.SetRowSpan(checkBox, 2);
                // The checked state is set here rather than bound, so each newly built cell starts
                // unchecked whatever its item holds.
                checkBox.IsChecked = false;
                checkBox.Scale = Device.RuntimePlatform == Device.iOS ? 1.2d : 1d;
                checkBox.Color = Color.FromRgba(50, 172, 56, 255);
                // Every row's checkbox feeds this one handler, and the sender passed to it
                // inherits that row's item as its BindingContext.
                checkBox.CheckedChanged += this.root.Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                Label deviceNameLabel = new Label();
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                deviceNameLabel.FontSize = 14d;
                deviceNameLabel.TextColor = Color.Black;
                deviceNameLabel.HorizontalTextAlignment = TextAlignment.Start;
                deviceNameLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(deviceNameLabel);

                Label deviceCodeLabel = new Label();
                Grid.SetRow(deviceCodeLabel, 1);
                Grid.SetColumn(deviceCodeLabel, 1);
                deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
                deviceCodeLabel.FontSize = 14d;
                deviceCodeLabel.TextColor = Color.Black;
                deviceCodeLabel.HorizontalTextAlignment = TextAlignment.Start;
                deviceCodeLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(deviceCodeLabel);

                Label nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                // Spanning both rows centres the name vertically across the whole cell.
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.FontSize = 14d;
                nameLabel.TextColor = Color.Black;
                nameLabel.HorizontalTextAlignment = TextAlignment.Center;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(nameLabel);

                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
