/*
 * Builds, in code, the visual tree for one row of an alarm history list and returns it wrapped in
 * a ViewCell. LoadDataTemplate creates a fixed-height grid of five rows and four columns. It puts
 * a fixed gray caption in column 0 of rows 1 to 4 and fills the remaining cells with labels. Those
 * labels bind by property name to the cell's binding context (Name, LevelColor, AlarmTime,
 * CategoryStr, TypeStr, Source, Content, StatusStr). No source is set here, so every bound value
 * comes from the object the list assigns to the cell.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Alarm {
    public partial class AlarmHistoryPage : global::Xamarin.Forms.ContentPage {

        private sealed partial class AlarmItemTemplate
        {
            /// <summary>
            /// Each call creates a new grid, new labels and a new cell, so no views are shared
            /// between rows that use this template.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // With zero spacing, the 170-unit height is split among the star rows only. The
                // weights total 5.2 stars. On iOS or Android, 6 units of vertical padding leave
                // 164, so the 1.1-star rows get about 164*1.1/5.2 ≈ 34.7 units and the 1-star rows
                // about 31.5.
                var grid = new Grid {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HeightRequest = 170,
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Column 0 is a fixed 80 units for captions. Columns 1 and 3 size to their
                // content, and column 2 takes whatever width is left. Value labels span columns 1
                // to 3, so they get all the width beyond the caption column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Only iOS and Android get padding. Any other platform keeps the grid's default
                // padding. Android adds 8 units on the right and iOS none.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        grid.Padding = new Thickness(10, 3, 0, 3);
                        break;
                    case Device.Android:
                        grid.Padding = new Thickness(10, 3, 8, 3);
                        break;
                }

                // The name spans columns 0 to 2, so it can run past the caption column. It shares
                // row 0 with the time, which sits alone in column 3. The name's text color is
                // bound to LevelColor, so it varies per row.
                var nameLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 3);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextColorProperty, "LevelColor");
                grid.Children.Add(nameLabel);

                var timeLabel = new Label {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                };
                // The time takes column 3, which is Auto width, so its text length sets the width
                // of that column in every row.
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 3);
                timeLabel.SetBinding(Label.TextProperty, "AlarmTime");
                grid.Children.Add(timeLabel);

                // Caption labels carry literal text and no binding, so they are the same in every
                // row.
                var typeCaptionLabel = new Label {
                    Text = "报警类型",
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(typeCaptionLabel, 1);
                Grid.SetColumn(typeCaptionLabel, 0);
                grid.Children.Add(typeCaptionLabel);

                // Category and type share one label through separate spans, each bound on its own
                // and joined by a fixed separator span.
                var categorySpan = new Span();
                categorySpan.SetBinding(Span.TextProperty, "CategoryStr");
                var typeSpan = new Span();
                typeSpan.SetBinding(Span.TextProperty, "TypeStr");
                var typeFormatted = new FormattedString();
                typeFormatted.Spans.Add(categorySpan);
                typeFormatted.Spans.Add(new Span { Text = "，" });
                typeFormatted.Spans.Add(typeSpan);
                var typeLabel = new Label {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = typeFormatted,
                };
                Grid.SetRow(typeLabel, 1);
                Grid.SetColumn(typeLabel, 1);
                Grid.SetColumnSpan(typeLabel, 3);
                grid.Children.Add(typeLabel);

                var sourceCaptionLabel = new Label {
                    Text = "报警源",
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(sourceCaptionLabel, 2);
                Grid.SetColumn(sourceCaptionLabel, 0);
                grid.Children.Add(sourceCaptionLabel);

                var sourceLabel = new Label {
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(sourceLabel, 2);
                Grid.SetColumn(sourceLabel, 1);
                Grid.SetColumnSpan(sourceLabel, 3);
                sourceLabel.SetBinding(Label.TextProperty, "Source");
                grid.Children.Add(sourceLabel);

                var contentCaptionLabel = new Label {
                    Text = "报警内容",
                    TextColor = Color.Gray,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(contentCaptionLabel, 3);
                Grid.SetColumn(contentCaptionLabel, 0);
                grid.Children.Add(contentCaptionLabel);

                // Content is capped at two lines. Its row 3 is one of the two 1.1-star rows, which
                // gives it slightly more height than the 1-star rows.
                var contentLabel = new Label {
                    MaxLines = 2,
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(contentLabel, 3);
                Grid.SetColumn(contentLabel, 1);
                Grid.SetColumnSpan(contentLabel, 3);
                contentLabel.SetBinding(Label.TextProperty, "Content");
                grid.Children.Add(contentLabel);

                var statusCaptionLabel = new Label {
                    Text = "报警状态",
                    TextColor = Color.Gray,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(statusCaptionLabel, 4);
                Grid.SetColumn(statusCaptionLabel, 0);
                grid.Children.Add(statusCaptionLabel);

                // Status goes through a one-span FormattedString rather than the label's Text
                // property, so the displayed text is just StatusStr.
                var statusSpan = new Span();
                statusSpan.SetBinding(Span.TextProperty, "StatusStr");
                var statusFormatted = new FormattedString();
                statusFormatted.Spans.Add(statusSpan);
                var statusLabel = new Label {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = statusFormatted,
                };
                Grid.SetRow(statusLabel, 4);
                Grid.SetColumn(statusLabel, 1);
                Grid.SetColumnSpan(statusLabel, 3);
                grid.Children.Add(statusLabel);

                // The grid becomes the cell's view, and the cell is what this method returns.
                return new ViewCell { View = grid };
            }
        }
    }
}
