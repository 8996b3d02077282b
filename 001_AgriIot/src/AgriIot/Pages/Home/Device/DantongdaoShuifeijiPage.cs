/*
 * Builds one item view in code: a grid 100 units high whose first column stacks the item's name,
 * image, state text and update time, with thin grey separators down its right edge and along its
 * bottom. Every shown value comes from a string-path binding, so the grid only fills in when its
 * binding context has properties with those names. A single tap anywhere on the grid goes to
 * text_Click.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public partial class DantongdaoShuifeijiPage : ContentPage
	{
        /// <summary>
        /// A new grid and tap recognizer are made on each call, so views never share children or
        /// handlers.
        /// </summary>
        private object LoadDataTemplate()
        {
            var separatorColor = new Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1);

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 100
            };
            // Rows 0, 2 and 3 split what the fixed rows leave: 100 - 20 - 1 = 79 units, about 26.3
            // each, since spacing is zero.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // This 1-unit row exists only to hold the bottom separator.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // This 1-unit column exists only to hold the vertical separator.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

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

            var stateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            stateLabel.SetBinding(Label.TextProperty, "BooleanLamp");
            stateLabel.SetBinding(Label.TextColorProperty, "ValueColor");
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

            // The 10-unit top and bottom margins keep the vertical line short of the cell edges.
            var verticalSeparator = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = separatorColor
            };
            Grid.SetRow(verticalSeparator, 0);
            Grid.SetColumn(verticalSeparator, 1);
            // Spanning rows 0 to 3 stops the vertical line above the bottom separator row.
            Grid.SetRowSpan(verticalSeparator, 4);
            grid.Children.Add(verticalSeparator);

            var horizontalSeparator = new StackLayout
            {
                BackgroundColor = separatorColor
            };
            Grid.SetRow(horizontalSeparator, 4);
            Grid.SetColumn(horizontalSeparator, 0);
            // Spanning both columns runs the bottom line under the vertical separator as well.
            Grid.SetColumnSpan(horizontalSeparator, 2);
            grid.Children.Add(horizontalSeparator);

            return grid;
        }
    }
}
