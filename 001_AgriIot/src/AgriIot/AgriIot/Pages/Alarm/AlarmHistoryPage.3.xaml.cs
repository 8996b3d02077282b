/*
 * Builds in code the list cell that displays one alarm history record for the partial
 * AlarmHistoryPage. LoadDataTemplate creates a new ViewCell around an eight-row, four-column Grid.
 * Row 0 holds a title and a time. Rows 1 to 7 each pair a fixed gray caption in column 0 with a
 * black value that spans columns 1 to 3. Every value comes from a binding path that resolves
 * against the cell's binding context. WithBinding attaches those bindings inline, so the whole
 * tree is one object initializer, and no state survives between calls.
 */
using System;
using AgriIot.Models;
using AgriIot.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    public partial class AlarmHistoryPage : ContentPage
    {
        /// <summary>
        /// Holds no fields. Calling LoadDataTemplate repeatedly yields independent cell trees that
        /// share no controls.
        /// </summary>
        private sealed class AlarmItemTemplate
        {
            /// <summary>
            /// The generic parameter with the BindableObject constraint returns the same concrete
            /// type it receives. That lets a freshly built Label or Span be bound and still be
            /// placed directly in a Grid child entry or a Spans list. Two calls can be nested to
            /// add two bindings to one control, as the title label does.
            /// </summary>
            private static T WithBinding<T>(T target, BindableProperty property, string path) where T : BindableObject
            {
                // Gives only a path with no source, so the value is looked up on the inherited
                // BindingContext, normally the list item behind the cell. A misspelled path does
                // not throw; the target simply stays empty.
                target.SetBinding(property, path);
                return target;
            }

            /// <summary>
            /// The return type is object so the method matches the Func&lt;object&gt; shape that a
            /// DataTemplate factory uses. Each call allocates a new cell, and no view instance is
            /// reused across rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var view = new ViewCell();
                // Height 280 with top and bottom padding of 3 leaves 274 units for eight star rows
                // totalling 8.2 stars, because rows 0 and 3 weigh 1.1. Row 0 and the two-line
                // content row 3 therefore get about 274 × 1.1 / 8.2 ≈ 36.8 each, and the others
                // about 33.4. Zero spacing means no gaps are subtracted. Column 0 is a fixed 80
                // for captions, and column 3 sizes to the time label. Android adds 8 of right
                // padding where iOS has none.
                var layout = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HeightRequest = 280,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1.1, GridUnitType.Star)},
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = new GridLength(1.1, GridUnitType.Star)},
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = GridLength.Star},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(80)},
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = GridLength.Auto}
                    },
                    Padding = new OnPlatform<Thickness>
                    {
                        Platforms =
                        {
                            new On { Platform = new[] { Device.iOS }, Value = new Thickness(10, 3, 0, 3) },
                            new On { Platform = new[] { Device.Android }, Value = new Thickness(10, 3, 8, 3) },
                        }
                    },
                    Children =
                    {
                        {
                            WithBinding(WithBinding(new Label
                            {
                                FontAttributes = FontAttributes.Bold,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Start
                            }, Label.TextProperty, "Name"), Label.TextColorProperty, "LevelColor"),
                            0, 3, 0, 1
                        },
                        {
                            WithBinding(new Label
                            {
                                FontSize = 14,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.End
                            }, Label.TextProperty, "AlarmTime"),
                            3, 0
                        },
                        {
                            new Label
                            {
                                // Four-int child entries in this grid read left, right, top,
                                // bottom, and two-int entries read left, top. This caption
                                // therefore sits at column 0, row 1, and its value spans columns 1
                                // to 3 of the same row. The title label before it covers columns 0
                                // to 2 of row 0, leaving column 3 for the bound alarm time.
                                Text = "报警类型",
                                TextColor = Color.Gray,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 1
                        },
                        {
                            new Label
                            {
                                // Because FormattedText is set, the label's own Text is not used.
                                // The displayed line is CategoryStr, a full-width comma, then
                                // TypeStr. For example, values "A" and "B" show as "A，B". If
                                // either value is null, only the comma and the other part remain.
                                FontSize = 14,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        WithBinding(new Span(), Span.TextProperty, "CategoryStr"),
                                        new Span{Text = "，"},
                                        WithBinding(new Span(), Span.TextProperty, "TypeStr"),
                                    }
                                },
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            1, 4, 1, 2
                        },
                        {
                            new Label
                            {
                                // Caption for the source row, row 2. Its bound Source value
                                // occupies columns 1 to 3 of the same row.
                                Text = "报警源",
                                TextColor = Color.Gray,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 2
                        },
                        {
                            WithBinding(new Label
                            {
                                FontSize = 14,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            }, Label.TextProperty, "Source"),
                            1, 4, 2, 3
                        },
                        {
                            new Label
                            {
                                // Caption for row 3, the taller content row. The content value
                                // beside it is capped at two lines, which is why this row gets the
                                // extra 1.1 star weight.
                                Text = "报警内容",
                                TextColor = Color.Gray,
                                FontSize = 14,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 3
                        },
                        {
                            WithBinding(new Label
                            {
                                FontSize = 14,
                                MaxLines = 2,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            }, Label.TextProperty, "Content"),
                            1, 4, 3, 4
                        },
                        {
                            new Label
                            {
                                // Caption for row 4. The value next to it shows the bound
                                // StatusStr text.
                                Text = "报警状态",
                                TextColor = Color.Gray,
                                FontSize = 14,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 4
                        },
                        {
                            new Label
                            {
                                // A FormattedString holding a single bound span still renders only
                                // that span's text. The label stays empty when StatusStr is null.
                                FontSize = 14,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        WithBinding(new Span(), Span.TextProperty, "StatusStr"),
                                    }
                                },
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            1, 4, 4, 5
                        },
                        {
                            new Label
                            {
                                // Caption for row 5. The value cell beside it reads AckTime from
                                // the item.
                                Text = "响应时间",
                                TextColor = Color.Gray,
                                FontSize = 14,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 5
                        },
                        {
                            new Label
                            {
                                // Shows AckTime through one bound span, so whatever the item
                                // exposes under that name is what appears, with no added
                                // formatting here.
                                FontSize = 14,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        WithBinding(new Span(), Span.TextProperty, "AckTime"),
                                    }
                                },
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            1, 4, 5, 6
                        },
                        {
                            new Label
                            {
                                // Caption for row 6. The value cell beside it reads HandleTime
                                // from the item.
                                Text = "处理时间",
                                TextColor = Color.Gray,
                                FontSize = 14,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 6
                        },
                        {
                            new Label
                            {
                                // Same single-span pattern as the acknowledgement time, bound to
                                // HandleTime in row 6.
                                FontSize = 14,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        WithBinding(new Span(), Span.TextProperty, "HandleTime"),
                                    }
                                },
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            1, 4, 6, 7
                        },
                        {
                            new Label
                            {
                                // Caption for the last row, row 7. This is the final grid child.
                                Text = "评分",
                                TextColor = Color.Gray,
                                FontSize = 14,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            0, 7
                        },
                        {
                            new Label
                            {
                                // Appends the fixed suffix " 星" after the bound GradeScore. A
                                // score of 4 therefore reads "4 星". The suffix still shows when
                                // the score is empty.
                                FontSize = 14,
                                TextColor = Color.Black,
                                VerticalTextAlignment = TextAlignment.Center,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        WithBinding(new Span(), Span.TextProperty, "GradeScore"),
                                        new Span
                                        {
                                            Text = " 星"
                                        }
                                    }
                                },
                                HorizontalTextAlignment = TextAlignment.Start
                            },
                            1, 4, 7, 8
                        }
                    }
                };
                // Attaching the grid as the ViewCell's View is what makes it the visible content
                // of the row. The cell's BindingContext flows down from here to every bound label
                // and span.
                view.View = layout;
                // Returned as object. The caller receives a fully bound but context-less cell,
                // whose values fill in once the list assigns the item as its BindingContext.
                return view;
            }
        }
    }
}
