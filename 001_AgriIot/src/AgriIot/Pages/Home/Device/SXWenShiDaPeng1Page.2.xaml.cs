/*
 * Builds, in code, the cell layout for one device: a fixed-height grid showing the bound device
 * name, a state icon and state text, and the bound update time. A thin divider runs down the right
 * edge and another along the bottom. Each cell the template produces gets its own grid, labels and
 * tap recognizer, and taps on the cell go to text_Click. Name and UpdateTime come from the item
 * bound to the cell, while the state image and text are fixed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        public SXWenShiDaPeng1Page()
        {
            InitializeComponent();
        }

        private DataTemplate CreateDeviceTemplate()
        {
            // The factory runs once per realized item, so each cell gets fresh views and its
            // bindings resolve against that cell's BindingContext.
            return new DataTemplate(() =>
            {
                var separatorColor = Color.FromHex("#EAEBEB");

                // With HeightRequest 100, the 20-unit and 1-unit rows take 21, leaving 79 split
                // evenly over the three star rows, about 26.3 each.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The one-unit second column holds only the vertical divider; all content sits in
                // column 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                // The recognizer is attached to the grid rather than a child, so the whole cell
                // acts as one tap target.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // Children.Add(view, column, row) takes the column first, then the row.
                grid.Children.Add(nameLabel, 0, 0);

                var stateImage = new Image { Source = "bz_stop_handle.png" };
                grid.Children.Add(stateImage, 0, 1);

                var stateLabel = new Label
                {
                    Text = "关到位",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Red,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                grid.Children.Add(stateLabel, 0, 2);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel, 0, 3);

                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = separatorColor
                };
                // The span form is (left, right, top, bottom) with exclusive ends, giving column 1
                // across rows 0 to 3. The 10-unit top and bottom margins shorten the line.
                grid.Children.Add(verticalLine, 1, 2, 0, 4);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = separatorColor
                };
                // Covers columns 0 and 1 in row 4 only, the 1-unit row, drawing a full-width
                // bottom rule.
                grid.Children.Add(horizontalLine, 0, 2, 4, 5);

                return grid;
            });
        }
    }
}
