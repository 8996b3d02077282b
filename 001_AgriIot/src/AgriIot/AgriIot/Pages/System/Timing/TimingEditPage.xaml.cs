/*
 * Builds, in code rather than XAML, the row template for a list of timing spans. Each row shows a
 * bound open time, a dashed separator, a bound open span, and a remove button whose clicks go to
 * this page's RemoveSpan_Tapped handler. Because the template is a factory, every row gets its own
 * grid, labels and button, each bound to that row's item through the cell's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AgriIot.Common;
using AgriIot.Utility;
using AgriIot.Views;
using AgriIot.Pages.System.Comm;
using AgriIot.Models;


namespace AgriIot.Pages.System.Timing
{
    public partial class TimingEditPage : ContentPage
    {
        private DataTemplate CreateTimespanTemplate()
        {
            // The lambda runs once per created cell, so the click handler attached inside it goes
            // onto each fresh button rather than a shared one.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0)
                };
                // The three equal star columns split the width left after the fixed 60-unit remove
                // column. For example, a 360-wide row minus 20 of padding leaves 340, and 340 - 60
                // = 280 gives about 93 per column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                var lblOpenTime = new Label
                {
                    MaxLines = 1,
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Binding by property name means an item without OpenTime leaves the label empty
                // rather than throwing.
                lblOpenTime.SetBinding(Label.TextProperty, "OpenTime");
                Grid.SetRow(lblOpenTime, 0);
                Grid.SetColumn(lblOpenTime, 0);
                grid.Children.Add(lblOpenTime);

                // The separator has static text and no binding, so it never changes with the item.
                var lblSeparator = new Label
                {
                    MaxLines = 1,
                    Text = "--------------",
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lblSeparator, 0);
                Grid.SetColumn(lblSeparator, 1);
                grid.Children.Add(lblSeparator);

                var lblOpenSpan = new Label
                {
                    MaxLines = 1,
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // End alignment pushes the span against the remove column, mirroring the
                // start-aligned open time.
                lblOpenSpan.SetBinding(Label.TextProperty, "OpenSpan");
                Grid.SetRow(lblOpenSpan, 0);
                Grid.SetColumn(lblOpenSpan, 2);
                grid.Children.Add(lblOpenSpan);

                // The stack wraps the button so that its EndAndExpand and CenterAndExpand options
                // place it inside the 60-unit cell.
                var removeStack = new StackLayout();
                Grid.SetRow(removeStack, 0);
                Grid.SetColumn(removeStack, 3);

                var btnRemove = new ImageButton
                {
                    HeightRequest = 30,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 0, 8, 0),
                    Source = "jianhao.png",
                    Scale = 1,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The handler receives this row's button as sender, and the button's
                // BindingContext is the row's item.
                btnRemove.Clicked += RemoveSpan_Tapped;
                removeStack.Children.Add(btnRemove);
                grid.Children.Add(removeStack);

                // Wrapping the grid in a ViewCell is what lets the list use it as a row.
                return new ViewCell { View = grid };
            });
        }
    }
}
