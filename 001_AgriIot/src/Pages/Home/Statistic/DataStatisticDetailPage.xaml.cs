/*
 * Builds, in code, the two Xamarin.Forms list-cell templates for the statistic detail page: a
 * four-column statistic row and a single centered name row. Each method returns a DataTemplate
 * whose factory builds a new ViewCell with its own views every time the list realizes a cell. All
 * bindings use plain property paths, so they resolve against whatever item the list assigns as
 * that cell's BindingContext.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Statistic
{
    public partial class DataStatisticDetailPage
    {
        #region Templates

        /// <summary>
        /// Data row: Day, Span, Times, Value + Unit
        /// </summary>
        private DataTemplate CreateStatisticRowTemplate()
        {
            // The lambda runs once per realized cell, so no Grid or Label instance is shared
            // between rows; the item must expose Day, Span, Times, Value and Unit for every column
            // to show text.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                // Four columns each weighted 1 star split the row width evenly, for example a
                // 400-unit row gives every column 100 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label dayLabel = new Label
                {
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(dayLabel, 0);
                dayLabel.SetBinding(Label.TextProperty, "Day");
                grid.Children.Add(dayLabel);

                Label spanLabel = new Label
                {
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(spanLabel, 1);
                spanLabel.SetBinding(Label.TextProperty, "Span");
                grid.Children.Add(spanLabel);

                Label timesLabel = new Label
                {
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(timesLabel, 2);
                timesLabel.SetBinding(Label.TextProperty, "Times");
                grid.Children.Add(timesLabel);

                // The label's own FontSize of 13 is set, but the spans below set their own sizes
                // and color, so the value shows at 15 and the unit beside it at 13.
                Label valueLabel = new Label
                {
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(valueLabel, 3);

                // The value and unit are bound as separate spans inside one label so they render
                // as a single run of text, such as a value followed directly by its unit.
                FormattedString formattedValue = new FormattedString();

                Span valueSpan = new Span { FontSize = 15 };
                valueSpan.SetBinding(Span.TextProperty, "Value");
                valueSpan.TextColor = Color.Gray;
                formattedValue.Spans.Add(valueSpan);

                Span unitSpan = new Span { FontSize = 13 };
                unitSpan.SetBinding(Span.TextProperty, "Unit");
                unitSpan.TextColor = Color.Gray;
                formattedValue.Spans.Add(unitSpan);

                // FormattedText is used instead of a Text binding, so this label shows only the
                // two spans.
                valueLabel.FormattedText = formattedValue;
                grid.Children.Add(valueLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Name row
        /// </summary>
        private DataTemplate CreateNameTemplate()
        {
            // Each cell holds only this one label, bound to the item's Name.
            return new DataTemplate(() =>
            {
                Label nameLabel = new Label { StyleId = "lbl_name" };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.FontSize = 14;
                nameLabel.TextColor = Color.Black;
                // CenterAndExpand centers the label horizontally within the full cell width.
                nameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.Center;

                return new ViewCell { View = nameLabel };
            });
        }

        #endregion
    }
}
