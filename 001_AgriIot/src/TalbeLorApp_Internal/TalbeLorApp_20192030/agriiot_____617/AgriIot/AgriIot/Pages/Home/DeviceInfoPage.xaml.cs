/*
 * Builds the rows of the device info list in code. Two DataTemplate factories produce ViewCells on
 * the same four-column grid: one shows a reading as a bold green label, the other puts an editable
 * CustomEntry in the value column. Both take the name, value and update time from bindings on the
 * list item and end with a right arrow. CreateItemGrid and CreateArrowImage supply the layout and
 * the arrow, so both kinds of row line up column for column.
 */
using AgriIot.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages\\Home\\DeviceInfoPage.xaml")]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Shared by the value label and the value entry, so readings and settings show the same
        /// green.
        /// </summary>
        private static readonly Color ValueColor = Color.FromHex("#23AC38");

        public DeviceInfoPage() {
            InitializeComponent();
        }

        private DataTemplate CreateReadingItemTemplate()
        {
            // The lambda runs for each cell the list creates, so every row gets its own grid,
            // labels and bindings instead of sharing views.
            return new DataTemplate(() =>
            {
                Grid grid = CreateItemGrid();

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = ValueColor,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueLabel, 1);
                // The path must match the item's property name exactly as written. A mismatch
                // leaves the value column blank without throwing.
                valueLabel.SetBinding(Label.TextProperty, "WeathValue");
                grid.Children.Add(valueLabel);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                grid.Children.Add(CreateArrowImage());

                return new ViewCell { View = grid };
            });
        }

        private DataTemplate CreateSettingItemTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid grid = CreateItemGrid();

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var valueStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueStack, 1);

                var valueEntry = new CustomEntry
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    TextColor = ValueColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Entry.Text binds two-way by default, so text typed here is written back to the
                // item's Value.
                valueEntry.SetBinding(Entry.TextProperty, "Value");
                // Each created entry subscribes Blue_PWD_Focused, so focusing any setting row's
                // value runs that handler with that entry as sender.
                valueEntry.Focused += Blue_PWD_Focused;
                valueStack.Children.Add(valueEntry);
                grid.Children.Add(valueStack);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                grid.Children.Add(CreateArrowImage());

                return new ViewCell { View = grid };
            });
        }

        private static Grid CreateItemGrid()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The two star columns split what is left after the fixed columns and padding. For
            // example, a 400-wide row leaves 400 − 20 − 140 − 10 = 230, so the name and value
            // columns get 115 each.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // A fixed width keeps the update time column aligned across rows, whatever the length
            // of its text.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            return grid;
        }

        private static Image CreateArrowImage()
        {
            var arrow = new Image
            {
                Source = "arrow_right.png",
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            // Index 3 is the 10-wide last column from CreateItemGrid, so a change to the column
            // list there must be matched here.
            Grid.SetColumn(arrow, 3);
            return arrow;
        }
    }
}
