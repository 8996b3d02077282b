/*
 * Builds the row template for a list of historical readings, where each item becomes a cell
 * showing a time followed by six values in one fixed-height row. The labels bind by path to Time
 * and Value0 through Value5 on the item set as the cell's binding context, so the item type must
 * expose those properties for any text to appear. The factory lambda builds a new grid and new
 * labels on each call, so no two cells share views.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    public partial class ManyHisDataPage : ContentPage
    {
        /// <summary>
        /// Returns a template rather than a finished cell, leaving the list to call the factory
        /// whenever it needs a cell for an item.
        /// </summary>
        private static DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The seven star widths add up to 8.5, so the time column gets 2.5/8.5, about 29%
                // of the width inside the padding, and each value column gets 1/8.5, about 12%.
                // The single 36-unit row fixes every cell's height.
                Grid grid = new Grid
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 0),
                    RowDefinitions = {
                    new RowDefinition {Height = new GridLength(36)}
                },
                    ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength(2.5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)}
                }
                };
                Label time = new Label
                {
                    TextColor = Color.Black,
                };
                // The binding path is resolved against the cell's binding context, so a missing
                // Time property leaves the label empty without raising an error.
                time.SetBinding(Label.TextProperty,
                    new Binding("Time"));
                Grid.SetRow(time, 0);
                Grid.SetColumn(time, 0);
                // Sized at 12, one step above the value labels, with default vertical placement
                // rather than centring.
                time.FontSize = 12;
                grid.Children.Add(time);
                // Each value label is centred vertically in the 36-unit row and placed one column
                // to the right of the one before.
                Label value0 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                value0.SetBinding(Label.TextProperty,
                    new Binding("Value0"));
                Grid.SetRow(value0, 0);
                Grid.SetColumn(value0, 1);
                value0.FontSize = 11;
                grid.Children.Add(value0);
                Label value1 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                value1.SetBinding(Label.TextProperty,
                    new Binding("Value1"));
                Grid.SetRow(value1, 0);
                Grid.SetColumn(value1, 2);
                value1.FontSize = 11;
                grid.Children.Add(value1);
                Label value2 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                value2.SetBinding(Label.TextProperty,
                    new Binding("Value2"));
                Grid.SetRow(value2, 0);
                Grid.SetColumn(value2, 3);
                value2.FontSize = 11;
                grid.Children.Add(value2);
                Label value3 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                value3.SetBinding(Label.TextProperty,
                    new Binding("Value3"));
                Grid.SetRow(value3, 0);
                Grid.SetColumn(value3, 4);
                value3.FontSize = 11;
                grid.Children.Add(value3);
                Label value4 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                value4.SetBinding(Label.TextProperty,
                    new Binding("Value4"));
                Grid.SetRow(value4, 0);
                Grid.SetColumn(value4, 5);
                value4.FontSize = 11;
                grid.Children.Add(value4);
                Label value5 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                value5.SetBinding(Label.TextProperty,
                    new Binding("Value5"));
                Grid.SetRow(value5, 0);
                Grid.SetColumn(value5, 6);
                value5.FontSize = 11;
                grid.Children.Add(value5);
                // The grid is wrapped in a StackLayout, which then becomes the cell's single view.
                StackLayout day = new StackLayout()
                {
                    Children = { grid }
                };
                // A ViewCell is the kind of cell the factory must return for a list to host this
                // custom layout.
                ViewCell end = new ViewCell()
                {
                    View = day
                };
                return end;
            });
        }
    }
}
