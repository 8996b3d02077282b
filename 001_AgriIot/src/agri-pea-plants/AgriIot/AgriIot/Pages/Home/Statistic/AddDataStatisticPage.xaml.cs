/*
 * Builds the cell that shows one data item in a list. The cell is a white, horizontally centred
 * grid: the top row shows the bound Name across all four columns, and the bottom row shows
 * DeviceName followed by DeviceComCode in literal parentheses. Bindings use property names only,
 * so each cell's BindingContext supplies the text at runtime.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Statistic
{
    public partial class AddDataStatisticPage : ContentPage
    {
        /// <summary>
        /// Creates new grid and label instances on every call, so no views are shared between
        /// cells. The ViewCell is returned typed as object.
        /// </summary>
        private static object LoadDataItemTemplate()
        {
            var grid = new Grid
            {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            // Two star rows split the cell height evenly between the name line and the device
            // line.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // Auto-width columns size to their content, so the brackets sit right against the
            // device code with no spacing.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameLabel = new Label
            {
                FontSize = 14d,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            // The span across all four columns lets the name centre over the whole device line
            // instead of only over column 0.
            Grid.SetColumnSpan(nameLabel, 4);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var deviceNameLabel = new Label
            {
                FontSize = 14d,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(deviceNameLabel, 1);
            Grid.SetColumn(deviceNameLabel, 0);
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            grid.Children.Add(deviceNameLabel);

            // The parentheses are fixed labels placed in their own columns, so the bindings need
            // no string format.
            var openBracketLabel = new Label
            {
                Text = "(",
                FontSize = 14d,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(openBracketLabel, 1);
            Grid.SetColumn(openBracketLabel, 1);
            grid.Children.Add(openBracketLabel);

            var deviceComCodeLabel = new Label
            {
                FontSize = 14d,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(deviceComCodeLabel, 1);
            Grid.SetColumn(deviceComCodeLabel, 2);
            deviceComCodeLabel.SetBinding(Label.TextProperty, "DeviceComCode");
            grid.Children.Add(deviceComCodeLabel);

            var closeBracketLabel = new Label
            {
                Text = ")",
                FontSize = 14d,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(closeBracketLabel, 1);
            Grid.SetColumn(closeBracketLabel, 3);
            grid.Children.Add(closeBracketLabel);

            // The grid is wrapped in a ViewCell because list item templates must produce a Cell,
            // not a plain view.
            var viewCell = new ViewCell();
            viewCell.View = grid;
            return viewCell;
        }
    }
}
