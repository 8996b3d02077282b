/*
 * Builds the row layout for a list of patrol history entries and returns it as a ViewCell. Each
 * row shows a bound title across the top, a bound image on the left, four captioned bound fields
 * stacked beside the image, and a fixed arrow icon on the right. The layout holds no state, so
 * each call returns a new, independent cell.
 */
namespace AgriIot.Pages.Patrol
{
    using System;

    using Xamarin.Forms;
    using AgriIot.Serve;

    public partial class PatrolHistoryInfoPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Returns object rather than ViewCell, so the result can be handed to code that expects a
        /// template factory returning object. Each call creates fresh views, so no view is shared
        /// between rows.
        /// </summary>
        object LoadDataTemplate()
        {
            // The five star rows give the title 1.5 of 5.5 shares of the height, about 27%, and
            // each field row 1 share, about 18%. The columns are a fixed 90 for the image, the
            // remaining width for the fields, and a fixed 30 for the icon.
            Grid grid = new Grid()
            {
                Padding = new Thickness(10, 5),
                RowSpacing = 0,
                ColumnSpacing = 5,
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(1.5,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=new GridLength(90)},
                    new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{Width=new GridLength(30)}
                }
            };
            Label label_title = new Label()
            {
                FontSize = 15,
                MaxLines = 1,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };
            // All bindings use property paths only, so they resolve against whatever
            // BindingContext the cell gets, normally the item behind the row.
            label_title.SetBinding(Label.TextProperty, "Describe");
            Image image = new Image()
            {
                Margin = new Thickness(0, 10),
                Aspect = Aspect.Fill
            };
            image.SetBinding(Image.SourceProperty, "ImagePathFirst");
            // Children.Add takes left, right, top and bottom, with right and bottom exclusive, so
            // (0, 3, 0, 1) places the title in row 0 across all three columns.
            grid.Children.Add(label_title, 0, 3, 0, 1);
            // (0, 1, 1, 5) places the image in column 0 across rows 1 to 4, beside all four field
            // labels.
            grid.Children.Add(image, 0, 1, 1, 5);
            // Each field label pairs a fixed gray caption span with a bound span. Read each
            // label's content from its binding path, because the variable names do not match what
            // the labels show.
            Span span_status = new Span();
            span_status.SetBinding(Span.TextProperty, "StrReturnStatus");
            Label label_myImei = new Label()
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span{ Text="反馈状态：" ,TextColor=Color.Gray},
                        span_status
                    }
                }
            };
            // This label and the three that follow sit in column 1, one per row from 1 to 4.
            grid.Children.Add(label_myImei, 1, 2, 1, 2);
            Span span_user = new Span();
            span_user.SetBinding(Span.TextProperty, "User");
            Label label_ValuesTime = new Label()
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span{ Text="执行发起人：" ,TextColor=Color.Gray},
                        span_user
                    }
                }
            };
            grid.Children.Add(label_ValuesTime, 1, 2, 2, 3);
            Span span_land = new Span();
            span_land.SetBinding(Span.TextProperty, "LandName");
            Label label_Status = new Label()
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span{ Text="任务地块：" ,TextColor=Color.Gray},
                        span_land
                    }
                }
            };
            grid.Children.Add(label_Status, 1, 2, 3, 4);
            Span span_time = new Span();
            span_time.SetBinding(Span.TextProperty, "CreatedTime");
            Label label_Area = new Label()
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span{ Text="反馈时间：" ,TextColor=Color.Gray},
                        span_time
                    }
                }
            };
            grid.Children.Add(label_Area, 1, 2, 4, 5);
            Image image_more = new Image()
            {
                Scale = 0.5,
                Source = "more_gray.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Aspect = Aspect.AspectFit
            };
            // (2, 3, 1, 4) covers rows 1 to 3 of the narrow right column, so the icon is centred
            // beside the fields rather than the title.
            grid.Children.Add(image_more, 2, 3, 1, 4);
            ViewCell cell = new ViewCell()
            {
                View = grid
            };
            return cell;
        }
    }
}
