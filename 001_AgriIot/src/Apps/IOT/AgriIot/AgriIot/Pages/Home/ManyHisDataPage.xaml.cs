/*
 * Builds the visual row for a history data list: a white, single-row grid where a wide time column
 * is followed by six equal value columns. Each label's text is bound by property name, so one row
 * shows Time and Value0 through Value5 of the item set as its binding context.
 */
using AgriIot.ViewModels.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    public partial class ManyHisDataPage : ContentPage
    {
        private sealed class HistoryRowTemplate
        {
            /// <summary>
            /// Creates a new cell tree on each call, so rows never share label instances. The
            /// object return type matches the Func&lt;object&gt; that a Xamarin.Forms DataTemplate
            /// accepts.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children = {
                                new Grid
                                {
                                    // Horizontal padding of 10 with none vertically, so the fixed
                                    // 36-unit row height is not reduced by padding.
                                    Padding = new Thickness(10, 0),
                                    BackgroundColor = Color.White,
                                    RowDefinitions =
                                    {
                                        new RowDefinition { Height = new GridLength(36) }
                                    },
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) }
                                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                        ,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                    },
                                    Children =
                                    {
                                          { WithTextBinding(new Label() { TextColor = Color.Black, FontSize = 12 }, "Time"), 0, 0 }
                                        , { WithTextBinding(new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 11 }, "Value0"), 1, 0 }
                                        , { WithTextBinding(new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 11 }, "Value1"), 2, 0 }
                                        , { WithTextBinding(new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 11 }, "Value2"), 3, 0 }
                                        , { WithTextBinding(new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 11 }, "Value3"), 4, 0 }
                                        , { WithTextBinding(new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 11 }, "Value4"), 5, 0 }
                                        , { WithTextBinding(new Label() { VerticalOptions = LayoutOptions.Center, FontSize = 11 }, "Value5"), 6, 0 }
                                    }
                                }
                        }
                    }
                };
            }

            /// <summary>
            /// Returns the same label so the binding can be applied inline inside the Grid's
            /// collection initializer, which takes a view, a column and a row.
            /// </summary>
            private static Label WithTextBinding(Label label, string path)
            {
                // The path is resolved against the label's binding context, which it inherits from
                // the cell's item.
                label.SetBinding(Label.TextProperty, path);
                return label;
            }
        }
    }
}
