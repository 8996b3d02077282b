/*
 * Builds in code the view for one list row: a ViewCell whose grid holds a device image with an
 * online dot, the name, ComCode and update-time texts, power and signal indicators, and six
 * measuring-point blocks that each pair a value with its name. LoadDataTemplate builds the whole
 * tree and uses CreatePointGrid, AddPointName and AddPointValue for the six repeated point blocks.
 * Every shown value comes from a Binding path, so the content comes from the cell's binding
 * context at run time. The only state shared between calls is the static value colour.
 */
namespace AgriIot.Pages.Home.ShuifeiJi.Page {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlFilePathAttribute("Pages\\Home\\ShuifeiJi\\Page\\DeviceControlPage.xaml")]
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage {

        private sealed partial class tc {
            /// <summary>
            /// One static brush colour is shared by every value label that AddPointValue creates,
            /// so changing it recolours all six point values at once.
            /// </summary>
            private static readonly Color ValueColor = Color.FromHex("#23AC38");

            /// <summary>
            /// Each call builds a new, unshared ViewCell and view tree, so rows never share
            /// controls. The return type is object, but the value is always the ViewCell built
            /// here.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();

                // The 10-unit padding applies only to the left and right. Rows have fixed heights
                // of 25, 25, 45 and 45, so the cell's content is 140 units tall. Column 0 is fixed
                // at 48 units to match the device image; columns 1 to 3 share the rest equally.
                var grid = new Grid {
                    Padding = new Thickness(10d, 0d),
                    ColumnSpacing = 0d,
                    RowSpacing = 0d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25d) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25d) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45d) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The image area spans rows 0 and 1, which is 50 units. An AbsoluteLayout lets the
                // online dot sit on top of the image.
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image {
                    HeightRequest = 48d,
                    Aspect = Aspect.AspectFit
                };
                // With AbsoluteLayoutFlags.All the rectangle (0,0,1,1) is proportional, so the
                // image fills the whole layout; the 48 height request and AspectFit keep its
                // aspect ratio.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0d, 0d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, new Binding("DevImage"));
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10d,
                    HeightRequest = 10d,
                    CornerRadius = new CornerRadius(5d),
                    VerticalOptions = LayoutOptions.Center
                };
                // With flags None these bounds are absolute units, so the 10×10 dot sits at x 39
                // to 49, on the top-right corner of the 48-wide image column.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39d, 0d, 10d, 10d));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The binding sets IsVisible, so the IsOnline property of the bound item needs to
                // yield a boolean; the dot is shown only while it is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOnline"));
                imageLayout.Children.Add(onlineDot);
                grid.Children.Add(imageLayout);

                // The name spans columns 1 and 2 of the top row. IsEnabled is false here, so the
                // label is drawn in its disabled state.
                var nameLabel = new Label {
                    IsEnabled = false,
                    FontSize = 14d,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(nameLabel);

                var updateTimeLabel = new Label {
                    FontSize = 13d,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 3);
                Grid.SetColumnSpan(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, new Binding("UpdateTime"));
                grid.Children.Add(updateTimeLabel);

                // ComCode shares row 1 with the update time and sits to its left, in columns 1 and
                // 2.
                var comCodeLabel = new Label {
                    FontSize = 13d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(comCodeLabel, 1);
                Grid.SetColumn(comCodeLabel, 1);
                Grid.SetColumnSpan(comCodeLabel, 2);
                comCodeLabel.SetBinding(Label.TextProperty, new Binding("ComCode"));
                grid.Children.Add(comCodeLabel);

                // Power image, power title, signal image and signal title all go into the single
                // cell of this one-row, one-column grid. They overlap and are kept apart only by
                // their margins, scales and horizontal alignments.
                var statusGrid = new Grid();
                Grid.SetRow(statusGrid, 0);
                Grid.SetColumn(statusGrid, 4);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Scale 0.4 shrinks the drawn image without changing its layout size, and the −30
                // left margin pulls it leftwards past the cell edge to make room for the title.
                var powerImage = new Image {
                    Scale = 0.4,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(-30d, 0d, 0d, 0d)
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, new Binding("PowerImage"));
                statusGrid.Children.Add(powerImage);

                var powerTitle = new Label {
                    FontSize = 12d,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(8d, 0d, 0d, 0d)
                };
                // No row is set here, so the default row 0 applies, the same cell as the power
                // image; the 8-unit left margin shifts the text beside it.
                Grid.SetColumn(powerTitle, 0);
                powerTitle.SetBinding(Label.TextProperty, new Binding("PowerTitle"));
                statusGrid.Children.Add(powerTitle);

                // Centred at 0.6 scale with a 20-unit left margin, the signal icon sits between
                // the power pair on the left and the signal title, which is aligned to the end.
                var signalImage = new Image {
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 0.6,
                    Margin = new Thickness(20d, 0d, 0d, 0d)
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, new Binding("SignalImage"));
                statusGrid.Children.Add(signalImage);

                var signalTitle = new Label {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(signalTitle, 0);
                signalTitle.SetBinding(Label.TextProperty, new Binding("SignalTitle"));
                statusGrid.Children.Add(signalTitle);
                grid.Children.Add(statusGrid);

                // The six point blocks fill rows 2 and 3. Column 1 holds points one and four,
                // column 2 holds points two and five, and column 3 holds points three and six.
                // Each pair shares the same vertical option and margin, so the two rows line up.
                var pointOne = CreatePointGrid(2, 1, LayoutOptions.Start, null);
                AddPointName(pointOne, "PointNameOne");
                AddPointValue(pointOne, "FullValue3", 2, LayoutOptions.Start, null);
                grid.Children.Add(pointOne);

                var pointFour = CreatePointGrid(3, 1, LayoutOptions.CenterAndExpand, null);
                AddPointName(pointFour, "PointNameFour");
                AddPointValue(pointFour, "FullValueFourData", 2, LayoutOptions.Start, LayoutOptions.Start);
                grid.Children.Add(pointFour);

                // The 35-unit right margin on the middle pair and the 30-unit left margin on the
                // right pair move them away from their neighbours.
                var pointTwo = CreatePointGrid(2, 2, LayoutOptions.CenterAndExpand, new Thickness(0d, 0d, 35d, 0d));
                AddPointName(pointTwo, "PointNameTwo");
                AddPointValue(pointTwo, "FullValueTwoData", 1, LayoutOptions.Center, null);
                grid.Children.Add(pointTwo);

                var pointFive = CreatePointGrid(3, 2, LayoutOptions.CenterAndExpand, new Thickness(0d, 0d, 35d, 0d));
                AddPointName(pointFive, "PointNameFive");
                AddPointValue(pointFive, "FullValueFiveData", 1, LayoutOptions.Center, null);
                grid.Children.Add(pointFive);

                var pointThree = CreatePointGrid(2, 3, LayoutOptions.EndAndExpand, new Thickness(30d, 0d, 0d, 0d));
                // The binding path is spelled PointNamethree, with a lower-case t, so the bound
                // item needs a property with exactly that spelling.
                AddPointName(pointThree, "PointNamethree");
                AddPointValue(pointThree, "FullValueThreeData", 1, LayoutOptions.Center, null);
                grid.Children.Add(pointThree);

                var pointSix = CreatePointGrid(3, 3, LayoutOptions.EndAndExpand, new Thickness(30d, 0d, 0d, 0d));
                AddPointName(pointSix, "PointNameSix");
                AddPointValue(pointSix, "FullValueSixData", 1, LayoutOptions.Center, null);
                grid.Children.Add(pointSix);

                // The grid becomes the cell's view only after all its children have been added;
                // the caller gets the finished cell.
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Makes the container for one point block, a 40-unit stack of two 20-unit rows in one
            /// star column. A null margin leaves the Grid default in place instead of overwriting
            /// it.
            /// </summary>
            private static Grid CreatePointGrid(int row, int column, LayoutOptions verticalOptions, Thickness? margin) {
                var pointGrid = new Grid {
                    VerticalOptions = verticalOptions
                };
                if (margin.HasValue) {
                    pointGrid.Margin = margin.Value;
                }
                Grid.SetRow(pointGrid, row);
                Grid.SetColumn(pointGrid, column);
                // Every point block spans two columns of the outer grid, starting at the given
                // column.
                Grid.SetColumnSpan(pointGrid, 2);
                pointGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20d) });
                pointGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20d) });
                pointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                return pointGrid;
            }

            /// <summary>
            /// The name goes in row 1, below the value; the path is passed to Binding unchanged, so
            /// a misspelled path just shows no text.
            /// </summary>
            private static void AddPointName(Grid pointGrid, string path) {
                var nameLabel = new Label {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 12d
                };
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding(path));
                pointGrid.Children.Add(nameLabel);
            }

            /// <summary>
            /// The value goes in row 0, above the name, in bold 12-point text in the shared colour.
            /// The caller chooses the horizontal alignment and the column span within the point
            /// grid.
            /// </summary>
            private static void AddPointValue(Grid pointGrid, string path, int columnSpan, LayoutOptions horizontalOptions, LayoutOptions? verticalOptions) {
                var valueLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = ValueColor,
                    HorizontalOptions = horizontalOptions,
                    FontSize = 12d
                };
                // A null vertical option keeps the Label default, so only the caller for point
                // four, which passes Start, changes it.
                if (verticalOptions.HasValue) {
                    valueLabel.VerticalOptions = verticalOptions.Value;
                }
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 0);
                Grid.SetColumnSpan(valueLabel, columnSpan);
                valueLabel.SetBinding(Label.TextProperty, new Binding(path));
                pointGrid.Children.Add(valueLabel);
            }
        }
    }
}
