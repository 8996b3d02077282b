/*
 * Builds the cell template that a list uses for a device item in the closed state: a fixed-height
 * grid with the item's name, a stopped-handle image, a fixed red state caption and the item's
 * update time, separated by thin grey lines. Every tap on a cell goes to the page's text_Click
 * handler.
 */
using AgriIot.Entity.Data;
using AgriIot.Services;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng2Page : ContentPage
    {
        private DataTemplate CreateClosedItemTemplate()
        {
            // The factory runs once per realised cell, so each item gets its own grid, labels and
            // gesture recogniser rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // Rows 0, 2 and 3 split what the fixed rows leave: with HeightRequest 100, the
                // 20-unit image row and the 1-unit divider row leave 79, so each star row gets
                // about 26.3.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // The 1-unit second column holds only the vertical divider; all content sits in
                // column 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                // The recogniser is on the whole grid, so a tap anywhere in the cell, including on
                // labels, raises text_Click.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                // Bindings resolve against each cell's item, so the item must expose Name and
                // UpdateTime properties.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var handleImage = new Image { Source = "bz_stop_handle.png" };
                Grid.SetRow(handleImage, 1);
                Grid.SetColumn(handleImage, 0);
                grid.Children.Add(handleImage);

                // The state text is fixed rather than bound, which is why this template only suits
                // items known to be closed.
                var stateLabel = new Label
                {
                    Text = "关到位",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Red,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                Grid.SetRow(stateLabel, 2);
                Grid.SetColumn(stateLabel, 0);
                grid.Children.Add(stateLabel);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                grid.Children.Add(timeLabel);

                // Spans rows 0–3 and stops short of the bottom divider; the 10-unit top and bottom
                // margins keep it off the cell edges.
                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalLine, 0);
                Grid.SetColumn(verticalLine, 1);
                Grid.SetRowSpan(verticalLine, 4);
                grid.Children.Add(verticalLine);

                // Spans both columns in the 1-unit last row, drawing the bottom divider across the
                // full cell width.
                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(horizontalLine, 4);
                Grid.SetColumn(horizontalLine, 0);
                Grid.SetColumnSpan(horizontalLine, 2);
                grid.Children.Add(horizontalLine);

                return grid;
            });
        }
    }
}
