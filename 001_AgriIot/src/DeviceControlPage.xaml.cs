/*
 * Builds one list cell for a device entry entirely in code and returns it as a ViewCell. A root
 * grid of two rows and three columns holds three areas. On the left is a device image with an
 * online dot over it. The top row carries the name and a power and signal strip. Below that sits a
 * detail block with a code, an update time and three value and name pairs. Every shown value comes
 * through a string-path binding against the cell's binding context, so the bound object needs
 * properties with exactly these names. The local CreateValueGrid helper stamps out the three
 * identically shaped value blocks.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    public partial class DeviceControlPage : ContentPage
    {
        private sealed partial class ta
        {
            /// <summary>
            /// Each call builds a new view tree, so no control is shared between cells. The
            /// declared return type is object, so code that needs ViewCell members has to cast the
            /// result.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // One colour value is reused by all three bold value labels, so changing it here
                // recolours all of them together.
                Color valueColor = Color.FromHex("#23AC38");

                // The helper places each value block in row 1 of its parent itself, so callers
                // only choose the column (0, 1 or 2). Its rows of 35 and 25 add up to 60, the
                // height of the detail grid's second row. Changing one without the other makes the
                // block overflow or fall short of its slot.
                Grid CreateValueGrid(int column)
                {
                    var grid = new Grid
                    {
                        ColumnSpacing = 0,
                        RowSpacing = 0
                    };
                    Grid.SetRow(grid, 1);
                    Grid.SetColumn(grid, column);
                    // Row 0 holds the bold value and row 1 the point name under it, because every
                    // caller puts its value label in row 0 and its name label in row 1.
                    grid.RowDefinitions.Add(new RowDefinition { Height = 35 });
                    grid.RowDefinitions.Add(new RowDefinition { Height = 25 });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    return grid;
                }

                // The fixed row heights of 30 and 80, plus 10 units of padding above and below,
                // give each cell 130 units of height.
                var root = new Grid
                {
                    Padding = new Thickness(10, 10),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                root.RowDefinitions.Add(new RowDefinition { Height = 30 });
                root.RowDefinitions.Add(new RowDefinition { Height = 80 });
                // The image column is fixed at 60 and the two star columns split the rest evenly.
                // For a 400-unit-wide cell, 400 minus 20 of horizontal padding minus 60 leaves
                // 320, so columns 1 and 2 get 160 each.
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The AbsoluteLayout lets the online dot sit over the device image at a fixed
                // offset instead of taking its own grid cell.
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // Spanning both rows gives the image area the full 110 units of row height.
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    Scale = 0.8,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // With AbsoluteLayoutFlags.All, the bounds 0,0,1,1 are proportional, so the image
                // fills the whole layout. It is then drawn at 0.8 of that size with its aspect
                // kept.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                // A 10-by-10 box with a corner radius of 5, half its side, renders as a circle.
                var onlineDot = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With flags None, these bounds are absolute units, so the dot covers x 39 to 49
                // at the top of the 60-unit image column. Because it is added after the image, it
                // is drawn above it.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot's visibility follows the bound IsOnline value.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                root.Children.Add(imageLayout);

                var nameLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                root.Children.Add(nameLabel);

                // The status strip has a single star cell. The power image, power label, signal
                // image and signal label all share it and are kept apart only by margins and
                // horizontal options, so changing one margin can make them overlap. The left
                // margin of 45 shifts the whole strip right within column 2.
                var statusGrid = new Grid
                {
                    Margin = new Thickness(45, 0, 0, 0)
                };
                Grid.SetRow(statusGrid, 0);
                Grid.SetColumn(statusGrid, 2);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var powerImage = new Image
                {
                    Scale = 0.4,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(-15, 0, 0, 0)
                };
                // A negative left margin of 15 pulls the power icon leftward past the start of the
                // strip's cell.
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(30, 0, 0, 0)
                };
                // No row is set here, so the label stays in the default row 0, the only row. Its
                // 30-unit left margin offsets the text from the cell's left edge.
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerLabel);

                var signalImage = new Image
                {
                    Scale = 0.6,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(30, 0, 0, 0)
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                // Right alignment with a 10-unit right margin keeps the signal text at the far end
                // of the strip, while the signal image is centred.
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalLabel);
                root.Children.Add(statusGrid);

                var detailGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The detail block spans columns 1 and 2, which is 320 units in the 400-wide
                // example. Its three star columns split that evenly, at about 106.7 units each.
                Grid.SetRow(detailGrid, 1);
                Grid.SetColumn(detailGrid, 1);
                Grid.SetColumnSpan(detailGrid, 2);
                // These rows of 20 and 60 add up to the 80-unit second row of the root grid.
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var comCodeLabel = new Label
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(comCodeLabel, 0);
                Grid.SetColumn(comCodeLabel, 0);
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
                detailGrid.Children.Add(comCodeLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(updateTimeLabel, 0);
                Grid.SetColumn(updateTimeLabel, 1);
                // The update time spans the second and third columns and is pushed to the right
                // end, while the code label takes the first column.
                Grid.SetColumnSpan(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                detailGrid.Children.Add(updateTimeLabel);

                // Each value block lands in row 1 of the detail grid through CreateValueGrid; only
                // the column differs, 0 here and then 1 and 2 below.
                var firstValueGrid = CreateValueGrid(0);

                var pointNameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(pointNameLabel, 1);
                Grid.SetColumn(pointNameLabel, 0);
                pointNameLabel.SetBinding(Label.TextProperty, "PointName");
                firstValueGrid.Children.Add(pointNameLabel);

                // Only this first value is tail-truncated and left-aligned; the other two value
                // labels are centred and set no truncation.
                var fullValueLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = valueColor,
                    FontSize = 15
                };
                Grid.SetRow(fullValueLabel, 0);
                Grid.SetColumn(fullValueLabel, 0);
                fullValueLabel.SetBinding(Label.TextProperty, "FullValue");
                firstValueGrid.Children.Add(fullValueLabel);
                detailGrid.Children.Add(firstValueGrid);

                var secondValueGrid = CreateValueGrid(1);

                var pointName2Label = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(pointName2Label, 1);
                Grid.SetColumn(pointName2Label, 0);
                pointName2Label.SetBinding(Label.TextProperty, "PointName2");
                secondValueGrid.Children.Add(pointName2Label);

                var fullValue2Label = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = valueColor,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 15
                };
                Grid.SetRow(fullValue2Label, 0);
                Grid.SetColumn(fullValue2Label, 0);
                fullValue2Label.SetBinding(Label.TextProperty, "FullValue2");
                secondValueGrid.Children.Add(fullValue2Label);
                detailGrid.Children.Add(secondValueGrid);

                var thirdValueGrid = CreateValueGrid(2);

                // This block binds PointNames and FullValueThree, which follow a different naming
                // pattern from PointName2 and FullValue2 above. The bound object must expose these
                // exact spellings for the labels to show text.
                var pointNamesLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    FontSize = 15
                };
                Grid.SetRow(pointNamesLabel, 1);
                Grid.SetColumn(pointNamesLabel, 0);
                pointNamesLabel.SetBinding(Label.TextProperty, "PointNames");
                thirdValueGrid.Children.Add(pointNamesLabel);

                var fullValueThreeLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = valueColor,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 15
                };
                Grid.SetRow(fullValueThreeLabel, 0);
                Grid.SetColumn(fullValueThreeLabel, 0);
                fullValueThreeLabel.SetBinding(Label.TextProperty, "FullValueThree");
                thirdValueGrid.Children.Add(fullValueThreeLabel);
                detailGrid.Children.Add(thirdValueGrid);

                root.Children.Add(detailGrid);

                // The assembled root grid becomes the cell's only view.
                return new ViewCell
                {
                    View = root
                };
            }
        }
    }
}
