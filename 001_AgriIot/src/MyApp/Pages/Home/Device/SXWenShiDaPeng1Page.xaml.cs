/*
 * Builds the per-item view for a list of points on this page. Each item becomes a 100-unit-high
 * grid showing a name, an image, a bold value whose text and color come from bindings, and an
 * update time. Thin gray lines border each item on the right and bottom. Every grid gets a
 * single-tap recognizer wired to text_Click, so tapping anywhere on an item reaches that handler.
 */
using AgriIot.API;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Services;
using AgriIot.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        private DataTemplate CreatePointItemTemplate()
        {
            // The factory runs once per rendered item, so each item gets its own grid, labels and
            // tap recognizer, and its bindings resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // Rows 0, 2 and 3 split what the fixed rows leave: 100 - 20 - 1 = 79, about 26.3
                // units each. Row 1 holds the 20-unit image and row 4 the 1-unit bottom line.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The 1-unit second column holds only the vertical divider, so all content sits in
                // column 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var image = new Image();
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
                valueLabel.SetBinding(Label.TextColorProperty, "ValueColor");
                grid.Children.Add(valueLabel);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                // Spans rows 0 to 3 in the thin column. The 10-unit top and bottom margins keep
                // this vertical line short of the item's edges.
                var columnDivider = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(columnDivider, 0);
                Grid.SetColumn(columnDivider, 1);
                Grid.SetRowSpan(columnDivider, 4);
                grid.Children.Add(columnDivider);

                var rowDivider = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                // Spans both columns in the 1-unit last row, drawing a full-width line along the
                // bottom of the item.
                Grid.SetRow(rowDivider, 4);
                Grid.SetColumn(rowDivider, 0);
                Grid.SetColumnSpan(rowDivider, 2);
                grid.Children.Add(rowDivider);

                return grid;
            });
        }
    }
}
