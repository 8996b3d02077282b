/*
 * Builds a template whose cells are fixed 100-unit-high grids showing a bound name, status image,
 * value and update time in one column, with thin grey lines on the right and bottom edges. Each
 * use of the factory builds a fresh grid, labels and tap recognizer, with every tap routed to the
 * page's text_Click.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // Rows from top hold the name, a 20-unit image, the value, the time and a 1-unit
                // bottom line. The three star rows share what the fixed rows leave: 100 - 20 - 1 =
                // 79, about 26.3 each.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Column 0 holds the content, and the 1-unit column 1 holds the vertical
                // separator.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                // The recognizer sits on the whole grid, so a tap anywhere in the cell raises
                // text_Click.
                tapGestureRecognizer.Tapped += text_Click;
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                var lbl_name = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                lbl_name.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(lbl_name, 0, 0);

                var img_status = new Image();
                img_status.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(img_status, 0, 1);

                var lbl_value = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromRgb(50, 172, 56),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                lbl_value.SetBinding(Label.TextProperty, "FullValue");
                grid.Children.Add(lbl_value, 0, 2);

                var lbl_time = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                lbl_time.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(lbl_time, 0, 3);

                var stack_line = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // Right and bottom bounds are exclusive, so this fills column 1 across rows 0 to
                // 3, inset by 10 units top and bottom.
                grid.Children.Add(stack_line, 1, 2, 0, 4);

                var stack_bottom = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // This spans both columns in the 1-unit row 4, drawing the bottom divider.
                grid.Children.Add(stack_bottom, 0, 2, 4, 5);

                return grid;
            });
        }
    }
}
