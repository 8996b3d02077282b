/*
 * Shows the detail page for a pump room (泵房) device. The constructor loads the XAML layout and
 * creates an IotService. CreateBengFangItemTemplate builds a tile for each item, bound to its
 * Name, Image, FullValue and UpdateTime, with thin separator lines. Tapping any tile runs
 * text_Click, which sets bengfangData.Order to "ON_OFF".
 */
using AgriIot.Services.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    ///     设备详情-泵房控制
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        private readonly IotService _iotService;

        public BengFangKZPage()
        {
            // Runs before anything else so the elements named in the XAML are set up before any
            // handler uses them.
            InitializeComponent();
            _iotService = new IotService();
        }

        /// <summary>
        ///     开机-关机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void text_Click(object sender, System.EventArgs e)
        {
            // The sender is never checked, so tapping any tile writes the same "ON_OFF" order.
            bengfangData.Order = "ON_OFF";
        }

        /// <summary>
        ///     泵房项模板
        /// </summary>
        private DataTemplate CreateBengFangItemTemplate()
        {
            // The factory runs once per shown item, so each item gets its own grid, labels and tap
            // recognizer. Its bindings resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 140
                };
                // Spacing is zero, so the three star rows split what is left of 140 after the
                // 20-unit image row and the 1-unit line row: (140 - 21) / 3 ≈ 39.67 each.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // The 1-unit second column holds the vertical separator, and the first column
                // takes the rest of the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                // The recognizer is attached to the grid rather than to a child, so it covers the
                // whole tile.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var image = new Image();
                image.SetBinding(Image.SourceProperty, "Image");
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#32AC38"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                valueLabel.SetBinding(Label.TextProperty, "FullValue");
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                grid.Children.Add(valueLabel);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                grid.Children.Add(timeLabel);

                // Spans the four content rows with a 10-unit margin at top and bottom, so the
                // 1-unit line stops short of the tile's edges.
                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalLine, 0);
                Grid.SetColumn(verticalLine, 1);
                Grid.SetRowSpan(verticalLine, 4);
                grid.Children.Add(verticalLine);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                // Spans both columns in the 1-unit bottom row, so the line also runs under the
                // separator column.
                Grid.SetRow(horizontalLine, 4);
                Grid.SetColumn(horizontalLine, 0);
                Grid.SetColumnSpan(horizontalLine, 2);
                grid.Children.Add(horizontalLine);

                return grid;
            });
        }
    }
}
