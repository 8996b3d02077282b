/*
 * Builds the row template for a list of device types on the map page. Each cell stacks a picture,
 * a name and a device count in one column. A single tap on any cell goes to
 * DevType_TapGestureRecognizer_Tapped. The bound item supplies Image, Name, DevCount and SelColor,
 * so the labels recolor whenever the item reports a SelColor change.
 */
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    public partial class MapPage : ContentPage,IDataUpdatable
    {
        private DataTemplate CreateDevTypeItemTemplate()
        {
            // The factory runs once per cell, so each cell gets its own grid and its own tap
            // recognizer, all wired to the same handler.
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                // The star heights split the cell 2:1:1, so the image gets half the height and
                // each label a quarter.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += DevType_TapGestureRecognizer_Tapped;
                grid.GestureRecognizers.Add(tap);

                // Scale draws the image at 60% of its laid-out size without shrinking its row.
                var image = new Image { Scale = 0.6 };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14
                };
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // Both labels bind TextColor to the same SelColor, so the name and the count
                // always change color together.
                nameLabel.SetBinding(Label.TextColorProperty, "SelColor");
                grid.Children.Add(nameLabel);

                var countLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14
                };
                Grid.SetRow(countLabel, 2);
                Grid.SetColumn(countLabel, 0);
                countLabel.SetBinding(Label.TextProperty, "DevCount");
                countLabel.SetBinding(Label.TextColorProperty, "SelColor");
                grid.Children.Add(countLabel);

                return new ViewCell { View = grid };
            });
        }
    }
}
