/*
 * Builds the row template for the alarm history list, one cell per alarm item. Each cell is a
 * 170-high grid with five rows and four columns. Gray caption labels sit in the fixed 80-wide
 * first column, and the bound values span the remaining columns. Text comes from the item's Name,
 * AlarmTime, CategoryStr, TypeStr, Source, Content, StatusStr and AckTime properties, and the
 * title colour comes from LevelColor. The factory is static and uses no page state, so any list on
 * the page can share it.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.Pages.Alarm
{
    public partial class AlarmHistoryPage : ContentPage
    {
        /// <summary>
        /// Row heights are star-weighted 1.1, 1, 1, 1.1 and 1, for 5.2 units in total. With 170
        /// high minus 6 of vertical padding, one unit is about 164 / 5.2 ≈ 31.5, so the title and
        /// content rows get about 34.7 each.
        /// </summary>
        private static DataTemplate CreateAlarmTemplate()
        {
            // The list runs this lambda each time it creates a cell, so every cell gets its own
            // grid, labels and bindings. The bindings then resolve against that cell's item.
            return new DataTemplate(() =>
            {
                //为单个数据创建显示样式
                Grid grid = new Grid()
                {
                    HeightRequest = 170,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = Device.RuntimePlatform == Device.iOS
                        ? new Thickness(10, 3, 0, 3)
                        : Device.RuntimePlatform == Device.Android
                            ? new Thickness(10, 3, 8, 3)
                            : new Thickness(),
                    RowDefinitions =
                    {
                        new RowDefinition{ Height=new GridLength(1.1,GridUnitType.Star) },
                        new RowDefinition{ Height=new GridLength(1,GridUnitType.Star) },
                        new RowDefinition{ Height=new GridLength(1,GridUnitType.Star) },
                        new RowDefinition{ Height=new GridLength(1.1,GridUnitType.Star) },
                        new RowDefinition{ Height=new GridLength(1,GridUnitType.Star) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width=new GridLength(80)},
                        new ColumnDefinition{ Width=GridLength.Auto},
                        new ColumnDefinition{ Width=GridLength.Star},
                        new ColumnDefinition{ Width=GridLength.Auto}
                    }
                };
                // Both the text and the colour of the title are bound, so an item's LevelColor
                // tints its name.
                Label name = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                name.SetBinding(Label.TextProperty, "Name");
                name.SetBinding(Label.TextColorProperty, "LevelColor");
                name.FontAttributes = FontAttributes.Bold;
                // Grid.Children.Add takes the column first and the row second, so (0, 0) is the
                // top-left cell.
                grid.Children.Add(name, 0, 0);
                // The title spans columns 0 to 2, which leaves the Auto-width column 3 to the
                // time. A long time string widens column 3 and narrows the space left for the
                // name.
                Grid.SetColumnSpan(name, 3);

                Label alarmTime = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
                alarmTime.SetBinding(Label.TextProperty, "AlarmTime");
                // The time is right-aligned in the last column, on the same row as the title.
                grid.Children.Add(alarmTime, 3, 0);

                Label type = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                // This caption is a literal string, not a binding, and stays the same for every
                // item.
                type.Text = "报警类型";
                type.TextColor = Color.Gray;
                grid.Children.Add(type, 0, 1);

                Span categorySpan = new Span();
                // Category and type are shown together in one label, joined by a comma span
                // between them.
                categorySpan.SetBinding(Span.TextProperty, "CategoryStr");
                Span typeSpan = new Span();
                typeSpan.SetBinding(Span.TextProperty, "TypeStr");
                // MaxLines 1 keeps a long category and type pair from growing taller than its
                // star-sized row.
                Label completType = new Label { FontSize = 14, MaxLines = 1, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                completType.TextColor = Color.Black;
                completType.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        categorySpan,
                        new Span{ Text = "，"},
                        typeSpan
                    }
                };
                // The value starts at column 1 and spans three columns, so it runs to the right
                // edge. The same placement is used for the source, content and status values.
                grid.Children.Add(completType, 1, 1);
                Grid.SetColumnSpan(completType, 3);

                Label source = new Label { Text = "报警源", FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                source.TextColor = Color.Gray;
                grid.Children.Add(source, 0, 2);

                Label sourceValue = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                sourceValue.SetBinding(Label.TextProperty, "Source");
                sourceValue.TextColor = Color.Black;
                grid.Children.Add(sourceValue, 1, 2);
                Grid.SetColumnSpan(sourceValue, 3);

                Label contentL = new Label { Text = "报警内容", FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                contentL.TextColor = Color.Gray;
                grid.Children.Add(contentL, 0, 3);

                Label content = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                content.SetBinding(Label.TextProperty, "Content");
                // Content may wrap onto two lines; this row and the title row get the 1.1 weight.
                content.MaxLines = 2;
                content.TextColor = Color.Black;
                grid.Children.Add(content, 1, 3);
                Grid.SetColumnSpan(content, 3);

                Label statusL = new Label { Text = "处理状态", FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                statusL.TextColor = Color.Gray;
                grid.Children.Add(statusL, 0, 4);

                Span statusSpan = new Span();
                statusSpan.SetBinding(Span.TextProperty, "StatusStr");
                // Only this span is gray, so the acknowledgement time looks muted inside the
                // otherwise black status label.
                Span ackTimeSpan = new Span { TextColor = Color.Gray };
                ackTimeSpan.SetBinding(Span.TextProperty, "AckTime");
                Label status = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                status.TextColor = Color.Black;
                // Produces text such as status（ack time）, with full-width parentheses written as
                // literal spans around the bound time.
                status.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        statusSpan,
                        new Span{ Text = "（" },
                        ackTimeSpan,
                        new Span{ Text = "）" }
                    }
                };
                grid.Children.Add(status, 1, 4);
                Grid.SetColumnSpan(status, 3);

                //使用ViewCell包装单个数据的显示样式
                ViewCell viewCell = new ViewCell { View = grid };
                // The grid becomes the cell's View, and the cell is what the list displays for
                // each item.
                return viewCell;
            });
        }
    }
}
