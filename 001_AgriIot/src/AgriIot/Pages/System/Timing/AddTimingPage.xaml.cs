/*
 * Builds in code the row view for a list of points on the timing-add page. Each row is a grid with
 * two rows and three columns: labels bound to the row item's DeviceName, DeviceCode and Name, and
 * a remove image button. The button's Clicked event goes to the page's RemovePoint_Tapped handler
 * through the template's root reference. SecondaryCellTemplate only holds a page reference and an
 * array of parent values.
 */
using AgriIot.Models;
using AgriIot.Utils;
using AgriIot.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTimingPage : ContentPage
    {
        private sealed partial class PointCellTemplate
        {
            /// <summary>
            /// Builds a new grid, new labels and a new handler subscription on every call, so no
            /// two rows share controls; the result is typed as object but is always a ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0)
                };
                // Two equal star rows split the cell height in half, so device name and device
                // code stack in the first column.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Columns 0 and 1 share the width left after the fixed 60-unit button column; for
                // a 360-wide cell with 10 padding each side, 340 minus 60 leaves 280, or 140 each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                var deviceNameLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 0);
                // Paths are plain strings resolved against the cell's binding context, so a
                // misspelled path leaves the label empty instead of raising an error.
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceNameLabel);

                var deviceCodeLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceCodeLabel, 1);
                Grid.SetColumn(deviceCodeLabel, 0);
                deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
                grid.Children.Add(deviceCodeLabel);

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Spanning both rows centers the name vertically across the whole cell.
                Grid.SetRowSpan(nameLabel, 2);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var buttonLayout = new StackLayout();
                Grid.SetRowSpan(buttonLayout, 2);
                Grid.SetColumn(buttonLayout, 2);

                var removeButton = new ImageButton
                {
                    HeightRequest = 30,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 0, 8, 0),
                    Source = ImageSource.FromFile("jianhao.png"),
                    Scale = 1,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // root must be set before this method runs, since the handler is looked up on it
                // here.
                removeButton.Clicked += root.RemovePoint_Tapped;
                buttonLayout.Children.Add(removeButton);
                // The StackLayout wrapper lets EndAndExpand and CenterAndExpand push the button
                // right and center it vertically within the column.
                grid.Children.Add(buttonLayout);

                var cell = new ViewCell
                {
                    View = grid
                };
                return cell;
            }
        }

        private sealed partial class SecondaryCellTemplate
        {
            /// <summary>
            /// Internal so the enclosing page can assign them; root gives the template a path back
            /// to page members.
            /// </summary>
            internal object[] parentValues;
            internal AddTimingPage root;
        }
    }
}
