/*
 * Builds the row template for a list of points: each row is a two-row grid with the device name
 * above the device code in the first column, the item's Name spanning both rows in the second, and
 * a delete image button in a fixed third column.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    public partial class LandDetailPage : ContentPage
    {
        DataTemplate CreatePointItemTemplate()
        {
            // The factory runs once per created cell, so every row gets its own controls and its
            // own Clicked subscription.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                Grid grid = new Grid() { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(10, 0, 10, 0) };
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                // The two star columns split whatever width is left after this fixed 50-unit
                // button column.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                var deviceName = new Label() { MaxLines = 1, FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
                deviceName.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceName, 0, 0);
                var deviceCode = new Label() { TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontSize = 14 };
                deviceCode.SetBinding(Label.TextProperty, "DeviceCode");
                grid.Children.Add(deviceCode, 0, 1);
                var value = new Label() { MaxLines = 1, FontSize = 14, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Center };
                value.SetBinding(Label.TextProperty, "Name");
                // The arguments are left, right, top and bottom, so the label sits in column 1 and
                // spans rows 0 and 1.
                grid.Children.Add(value, 1, 2, 0, 2);
                // Transparent background (alpha 0) so only the image shows.
                var delete = new ImageButton()
                {
                    Source = "jianhao.png",
                    Aspect = Aspect.AspectFit,
                    Scale = 1,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0)
                };
                // The sender is this button, whose inherited BindingContext is the row's item.
                delete.Clicked += RemovePoin_Tapped;
                grid.Children.Add(delete, 2, 3, 0, 2);
                cell.View = grid;
                return cell;
            });
        }
    }
}
