/*
 * Builds, in code, the list row for one device: a ViewCell whose grid shows a device picture with
 * an online dot, the name, a value and point name, the update time, and, under the name, the
 * communication code with power and signal status. Every control gets its data through a binding
 * path on the cell's binding context. The item given as context must therefore expose DevImage,
 * IsOnline, Name, FullValue, PointName, UpdateTime, ComCode, PowerImage, PowerTitle, SignalImage
 * and SignalTitle. A path that does not resolve leaves that control at its default value. Each
 * call builds a new control tree, so no state is shared between cells.
 */
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    public partial class DeviceControlPage : ContentPage
    {
        private sealed class DeviceCellTemplate
        {
            /// <summary>
            /// The object return type lets this method serve as the factory delegate a DataTemplate
            /// takes. Each call returns a separate cell with its own controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                // A Color with alpha 0 is fully transparent, so the list's own background shows
                // through the row.
                var root = new Grid
                {
                    Padding = new Thickness(10, 8),
                    BackgroundColor = new Color(0, 0, 0, 0),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The row is 30 plus 40 units tall, plus 8 units of padding above and below. For a
                // 360-wide cell, 10 units of padding each side leave 340. Column 0 takes 48 of
                // that, and the two star columns split the remaining 292 into 146 each.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Device picture with the online marker in its top right corner
                var pictureLayout = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(pictureLayout, 0);
                Grid.SetColumn(pictureLayout, 0);
                // Spanning both rows centres the picture against the full 70-unit height instead
                // of only the name row.
                Grid.SetRowSpan(pictureLayout, 2);

                var deviceImage = new Image
                {
                    HeightRequest = 45,
                    Aspect = Aspect.AspectFit
                };
                // With AbsoluteLayoutFlags.All, bounds of (0, 0, 1, 1) are proportions, so the
                // image fills the whole layout whatever its size.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                pictureLayout.Children.Add(deviceImage);

                var onlineMarker = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // Flags None makes these bounds absolute units. The dot sits at x 39 to 49 and y 0
                // to 10, over the picture's top right corner.
                AbsoluteLayout.SetLayoutBounds(onlineMarker, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineMarker, AbsoluteLayoutFlags.None);
                // Binding IsVisible hides the dot whenever IsOnline is false, which turns the dot
                // into the online indicator.
                onlineMarker.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                pictureLayout.Children.Add(onlineMarker);

                root.Children.Add(pictureLayout);

                var nameLabel = new Label
                {
                    FontSize = 15,
                    TextColor = Color.Black,
                    Margin = new Thickness(10, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                root.Children.Add(nameLabel);

                // The value and point name labels share row 0, column 2. One is centred and the
                // other is pushed to the end, so short texts sit side by side, while long texts
                // can overlap.
                var valueLabel = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#23AC38"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                valueLabel.SetBinding(Label.TextProperty, "FullValue");
                root.Children.Add(valueLabel);

                var pointNameLabel = new Label
                {
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(pointNameLabel, 0);
                Grid.SetColumn(pointNameLabel, 2);
                pointNameLabel.SetBinding(Label.TextProperty, "PointName");
                root.Children.Add(pointNameLabel);

                // EndAndExpand drops the update time to the bottom of the 40-unit row, under the
                // point name.
                var updateTimeLabel = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                root.Children.Add(updateTimeLabel);

                // Communication code with power and signal status below it
                var detailGrid = new Grid
                {
                    Margin = new Thickness(10, -5, 0, 0),
                    BackgroundColor = new Color(0, 0, 0, 0),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                Grid.SetRow(detailGrid, 1);
                Grid.SetColumn(detailGrid, 1);
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var comCodeLabel = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetRow(comCodeLabel, 0);
                Grid.SetColumn(comCodeLabel, 0);
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
                detailGrid.Children.Add(comCodeLabel);

                // All four status controls share the single cell of this grid. Their horizontal
                // options and margins, not columns, keep them apart.
                var statusGrid = new Grid
                {
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 0);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Scale 0.5 draws the icon at half size without changing its layout slot. The -8
                // left margin offsets the blank space this leaves on the left.
                var powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-8, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");
                statusGrid.Children.Add(powerImage);

                // The 30-unit left margin starts the power text just to the right of the shrunken
                // power icon. With no row set, the label defaults to row 0.
                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    Margin = new Thickness(30, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerLabel);

                // The icon and its label are both centred. The icon's 20-unit right margin and the
                // label's 20-unit left margin push them apart, so the icon sits just left of the
                // centre and the text just right of it.
                var signalImage = new Image
                {
                    Scale = 0.7,
                    Margin = new Thickness(0, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(20, 0, 0, 0)
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalLabel);

                detailGrid.Children.Add(statusGrid);
                root.Children.Add(detailGrid);

                // Returning the cell with the root as its View is all a list needs. Bindings
                // resolve once the list assigns the row's item as the binding context.
                cell.View = root;
                return cell;
            }
        }
    }
}
