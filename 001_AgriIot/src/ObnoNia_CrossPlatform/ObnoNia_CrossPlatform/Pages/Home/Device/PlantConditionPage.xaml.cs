/*
 * Builds the list item template for plant conditions. Each item is a fixed-height grid that binds
 * the item's Name, Image, Value and UpdateTime properties to views stacked in one column, with
 * thin grey dividers on the right and bottom edges. A single tap on the grid is routed to
 * text_Click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
        private DataTemplate CreateConditionItemTemplate()
        {
            // The factory lambda runs for each item the template creates, so every item gets its
            // own grid, labels and tap recognizer rather than sharing instances.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // Of the 100-unit height, the 20-unit image row and the 1-unit divider row are
                // fixed. The remaining 79 units are split 1:2:1 by the star rows, about 19.75,
                // 39.5 and 19.75 for the name, value and update time.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Column 0 holds the content, and column 1 is a 1-unit strip that holds only the
                // vertical divider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The recognizer is attached to the grid itself, so the whole item, not one child
                // view, is the tap target.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Binding paths are plain strings resolved at runtime against the item's binding
                // context, so a renamed property is not caught when the code compiles.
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
                    TextColor = Color.FromHex("#23AC38"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    Margin = new Thickness(20, 2, 20, 2),
                    VerticalOptions = LayoutOptions.Center
                };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                grid.Children.Add(valueLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 0);
                grid.Children.Add(updateTimeLabel);

                var verticalDivider = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalDivider, 0);
                Grid.SetColumn(verticalDivider, 1);
                // Spanning rows 0 to 3 ends the vertical divider above the bottom divider row, and
                // its 10-unit top and bottom margins keep it short of those edges.
                Grid.SetRowSpan(verticalDivider, 4);
                grid.Children.Add(verticalDivider);

                var horizontalDivider = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(horizontalDivider, 4);
                Grid.SetColumn(horizontalDivider, 0);
                // Spanning both columns makes the bottom divider run the full width of the item,
                // including the vertical divider's column.
                Grid.SetColumnSpan(horizontalDivider, 2);
                grid.Children.Add(horizontalDivider);

                return grid;
            });
        }
    }
}
