/*
 * Builds the item template for a device list, one row per device, from view objects created in
 * code. Each row is an 80-unit-high cell with a 70-unit icon column, a stretching middle column
 * and an auto-sized right column. Every label and the online dot read their values through
 * bindings to the row item's DevImage, IsOnline, Name, LastDate, DeviceType and ComCode
 * properties.
 */
using AgriIot.Common.Units;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    public partial class DveShuiFeiJiPage : ContentPage
    {
        private static DataTemplate CreateDeviceItemTemplate()
        {
            // The factory lambda runs once per cell created, so every row gets its own views whose
            // bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                // With HeightRequest 80 and two star rows, each row gets about 40 units, minus
                // nothing vertically since padding is only horizontal.
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HeightRequest = 80
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The middle star column takes whatever the fixed 70 and the Auto column leave, so
                // long names are cut by the name label's tail truncation instead of squeezing the
                // right column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var iconLayout = new AbsoluteLayout();

                var image = new Image
                {
                    BackgroundColor = Color.White,
                    Aspect = Aspect.AspectFit,
                    Scale = 0.7
                };
                // Proportional bounds (0,0,1,1) with flags All stretch the image over the whole
                // icon area, and Scale 0.7 then shrinks it to 70% around its centre.
                AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
                image.SetBinding(Image.SourceProperty, "DevImage");
                iconLayout.Children.Add(image);

                var onlineDot = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // Flags None make these absolute units: a 10x10 square at x=39, y=0, and
                // CornerRadius 5 (half of 10) makes it a circle.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                iconLayout.Children.Add(onlineDot);

                Grid.SetRow(iconLayout, 0);
                Grid.SetColumn(iconLayout, 0);
                // Spanning both rows gives the icon the full cell height.
                Grid.SetRowSpan(iconLayout, 2);
                grid.Children.Add(iconLayout);

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                var lastDateLabel = new Label
                {
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Date and type share the Auto column, so its width follows the wider of the two
                // texts.
                lastDateLabel.SetBinding(Label.TextProperty, "LastDate");
                Grid.SetRow(lastDateLabel, 0);
                Grid.SetColumn(lastDateLabel, 2);
                grid.Children.Add(lastDateLabel);

                var deviceTypeLabel = new Label
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deviceTypeLabel.SetBinding(Label.TextProperty, "DeviceType");
                Grid.SetRow(deviceTypeLabel, 1);
                Grid.SetColumn(deviceTypeLabel, 2);
                grid.Children.Add(deviceTypeLabel);

                var comCodeLabel = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center
                };
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
                Grid.SetRow(comCodeLabel, 1);
                Grid.SetColumn(comCodeLabel, 1);
                grid.Children.Add(comCodeLabel);

                // ViewCell is the cell type that hosts an arbitrary view, here the grid.
                return new ViewCell { View = grid };
            });
        }
    }
}
