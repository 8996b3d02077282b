/*
 * Builds the visual tree for one list-item card in code rather than XAML, as a nested class of the
 * home page. The code sets each child's grid position with the Cell extension and ties each
 * child's display values to properties of the item bound to it with the Bind extension. Row 0
 * column 1 and row 1 column 0 each hold two labels. The IsHidden and IsShow flags on the item
 * choose which of each pair is visible, so the card shows either the status/water-holding set or
 * the crop/humidity-limit set.
 */
using AgriIot.Serve;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    public partial class HomePage : ContentPage, IDataUpdatable
    {
        private sealed partial class ps
        {
            /// <summary>
            /// Returns a fresh Grid on each call, as a data template factory needs. The rows split
            /// the 80-unit height 1.2:1:1, so they get about 30, 25 and 25 units. The columns split
            /// the width left after the 12 and 10 horizontal padding 2:1. The grid background has
            /// zero alpha, so only the rounded BoxView colours the card.
            /// </summary>
            internal object LoadDataTemplate() => new Grid
            {
                HeightRequest = 80,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(12, 0, 10, 0),
                BackgroundColor = new Color(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1.2*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2*") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                },
                Children =
                {
                    new BoxView
                    {
                        // The BoxView comes first among the children, so later labels and the
                        // image draw on top of it. It spans all three rows and both columns to act
                        // as the card's rounded background, with its colour taken from the item's
                        // StrBgColor.
                        CornerRadius = (CornerRadius)new CornerRadiusTypeConverter().ConvertFromInvariantString("6"),
                    }.Cell(row: 0, column: 0, rowSpan: 3, columnSpan: 2)
                     .Bind(BoxView.BackgroundColorProperty, path: "StrBgColor"),

                    new Label {
                        Padding =new Thickness(10,3,0,0),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment=TextAlignment.Start,
                        FontSize =14,
                        TextColor = Color.White,
                    }.Cell(row: 0, column: 0, columnSpan: 2)
                     .Bind(Label.TextProperty, path: "Name"),

                    new Label {
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.White,
                        FontSize=13,
                        HorizontalTextAlignment=TextAlignment.Start,
                        FormattedText=new FormattedString
                        {
                            Spans =
                            {
                                new Span { }.Bind(Span.TextProperty, path: "StrStatus"),
                            }
                        }
                    }.Cell(row: 0, column: 1)
                     .Bind(Label.IsVisibleProperty, path: "IsHidden"),

                    new Label {
                         VerticalTextAlignment = TextAlignment.Center,
                        Padding =new Thickness(10,0,0,0),
                        TextColor = Color.White,
                        FontSize=13,
                        HorizontalTextAlignment=TextAlignment.Start,
                        FormattedText=new FormattedString
                        {
                            Spans =
                            {
                                new Span { Text="持水量：" },
                                new Span { }.Bind(Span.TextProperty, path: "HighHumi"),
                            }
                        }
                    }.Cell(row: 1, column: 0)
                     .Bind(Label.IsVisibleProperty, path: "IsHidden"),

                    new Label {
                        VerticalTextAlignment = TextAlignment.Center,
                        Padding =new Thickness(10,0,0,3),
                        TextColor = Color.White,
                        FontSize=13,
                        HorizontalTextAlignment=TextAlignment.Start,
                        FormattedText=new FormattedString
                        {
                            Spans =
                            {
                                new Span { Text="面积(亩)：" },
                                new Span {  }.Bind(Span.TextProperty, path: "Area"),
                            }
                        }
                    }.Cell(row: 2, column: 0),

                    new Label {
                         VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.White,
                        FontSize=13,
                        HorizontalTextAlignment=TextAlignment.Start,
                        FormattedText=new FormattedString
                        {
                            Spans =
                            {
                                new Span { }.Bind(Span.TextProperty, path: "Crop"),
                            }
                        }
                    }.Cell(row: 0, column: 1)
                     .Bind(Label.IsVisibleProperty, path: "IsShow"),

                    new Label {
                         VerticalTextAlignment = TextAlignment.Center,
                        Padding =new Thickness(10,0,0,0),
                        TextColor = Color.White,
                        FontSize=13,
                        HorizontalTextAlignment=TextAlignment.Start,
                        FormattedText=new FormattedString
                        {
                            Spans =
                            {
                                new Span { Text="湿度上限：" },
                                new Span {  }.Bind(Span.TextProperty, path: "HighHumi"),
                            }
                        }
                    }.Cell(row: 1, column: 0)
                     .Bind(Label.IsVisibleProperty, path: "IsShow"),

                    new Image {
                        WidthRequest = 35,
                        VerticalOptions = LayoutOptions.End,
                        Margin = new Thickness(0,0,11,11),
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("land.png")
                    }.Cell(row: 1, column: 1, rowSpan: 2),
                }
            };
        }
    }

    /// <summary>
    /// Provides fluent helpers so that children can be positioned and bound inside object
    /// initializers, which cannot hold separate statements.
    /// </summary>
    internal static class TemplateBindingExtensions
    {
        /// <summary>
        /// Binds the property by path only, so the binding resolves against whatever BindingContext
        /// the element inherits from the templated item. It returns the same instance so that calls
        /// can be chained after Cell.
        /// </summary>
        public static T Bind<T>(this T bindable, BindableProperty property, string path) where T : BindableObject
        {
            bindable.SetBinding(property, path);
            return bindable;
        }

        /// <summary>
        /// Stores the Grid attached properties on the element itself, so they can be set before the
        /// element is added to a Grid's Children. With the defaults the element covers one cell.
        /// For example, Cell(row: 1, column: 1, rowSpan: 2) places the image over rows 1 and 2 of
        /// the right column.
        /// </summary>
        public static T Cell<T>(this T bindable, int row, int column, int rowSpan = 1, int columnSpan = 1) where T : BindableObject
        {
            Grid.SetRow(bindable, row);
            Grid.SetColumn(bindable, column);
            // Spans are written even when they equal 1, so every call leaves all four attached
            // values set explicitly.
            Grid.SetRowSpan(bindable, rowSpan);
            Grid.SetColumnSpan(bindable, columnSpan);
            // Returning the element lets Bind be chained after Cell, and lets the result be used
            // directly as a collection-initializer entry.
            return bindable;
        }
    }
}
