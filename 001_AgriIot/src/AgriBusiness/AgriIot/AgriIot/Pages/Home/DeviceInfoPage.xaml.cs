/*
 * Builds the two row templates that a list on this page can use to show data points. Each template
 * is a factory: Xamarin.Forms calls the lambda once per cell it creates, so every row gets its own
 * new Grid and controls. Both rows share the same four-column layout: the name, a state shown by a
 * switch or an image, the update time, and a fixed arrow. Text and state come from bindings to the
 * row item's Name, BooleanValue or ImageColor, and UpdateTime properties.
 */
using AgriIot.DataLogic;
using AgriIot.Models;
using AgriIot.Resource;
using AgriIot.Services;
using AgriIot.Utils;
using AgriIot.Views;
using AgriIot.Views.PopView;
using AgriIot.Views.ViewCells;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Row template that shows a true/false point as a read-only switch bound to BooleanValue.
        /// </summary>
        private DataTemplate CreateSwitchPointTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // The two star columns have equal weight, so they split whatever the fixed 140 and
                // 10 columns leave over. For example, a 400-wide cell minus 20 of padding leaves
                // 380, and 380 - 150 = 230 gives 115 to each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                // No column is set here, so the label sits in column 0 and row 0 by default.
                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // IsEnabled is false, so the user cannot flip the switch. It only mirrors the
                // bound value.
                var valueSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 1.3
                };
                Grid.SetColumn(valueSwitch, 1);
                valueSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                grid.Children.Add(valueSwitch);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                // The arrow is not bound, so every row shows the same image in the 10-wide last
                // column. Scale enlarges it when drawn without widening the column.
                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrow_right.png"),
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Row template with the same layout as the switch row, but the state is shown by an image
        /// bound to ImageColor instead of a switch.
        /// </summary>
        private DataTemplate CreateImagePointTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Two plain Star columns have the same 1:1 ratio as the two 0.5 star columns in
                // the switch template, so both row types line up.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var stateImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Scale = 0.6
                };
                Grid.SetColumn(stateImage, 1);
                // The value of ImageColor on the row item becomes the image source, so that
                // property decides which picture each row shows.
                stateImage.SetBinding(Image.SourceProperty, "ImageColor");
                grid.Children.Add(stateImage);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrow_right.png"),
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                return new ViewCell { View = grid };
            });
        }
    }
}
