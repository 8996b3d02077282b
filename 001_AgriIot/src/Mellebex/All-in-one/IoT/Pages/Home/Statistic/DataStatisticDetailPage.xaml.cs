/*
 * Builds the row template for a list of statistics. Each row is a four-column grid showing start
 * time, end time, span, and a value followed by its unit. Every label gets its text through a
 * binding to a property name on the row's item. The template wraps the grid in a ViewCell, so it
 * is meant for a cell-based list.
 */
using System;
using AgriIot.Models;
using AgriIot.Models.Dtos;
using AgriIot.Services.Api;
using AgriIot.Services.Signalr;
using AgriIot.Utils.Constant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticDetailPage : ContentPage
    {
        /// <summary>
        /// Uses no instance state, so each call gives a separate template. The factory lambda runs
        /// for every cell created, so each row gets its own grid and labels.
        /// </summary>
        private static DataTemplate CreateStatisticItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Four star columns of weight 1 split the width equally; a 360-unit row gives each
                // column 90 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var startTimeLabel = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Binding paths are plain strings resolved against the row's binding context at
                // runtime, so a misspelled or absent property leaves the label without text
                // instead of failing the build.
                startTimeLabel.SetBinding(Label.TextProperty, "StartTime");
                Grid.SetColumn(startTimeLabel, 0);
                grid.Children.Add(startTimeLabel);

                var endTimeLabel = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                endTimeLabel.SetBinding(Label.TextProperty, "EndTime");
                Grid.SetColumn(endTimeLabel, 1);
                grid.Children.Add(endTimeLabel);

                // No FontSize is set here, so the span column uses the default label size while
                // the other columns use 13.
                var spanLabel = new Label
                {
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                spanLabel.SetBinding(Label.TextProperty, "Span");
                Grid.SetColumn(spanLabel, 2);
                grid.Children.Add(spanLabel);

                // Value and unit are spans of one FormattedString and render as a single run.
                // Value "23.5" with unit "%" shows "23.5%" with no space unless the bound text has
                // one.
                var valueSpan = new Span
                {
                    FontSize = 15,
                    TextColor = Color.Gray
                };
                valueSpan.SetBinding(Span.TextProperty, "Value");

                var unitSpan = new Span
                {
                    FontSize = 13,
                    TextColor = Color.Gray
                };
                unitSpan.SetBinding(Span.TextProperty, "Unit");

                var formattedValue = new FormattedString();
                formattedValue.Spans.Add(valueSpan);
                formattedValue.Spans.Add(unitSpan);

                // The spans set their own font sizes, which take precedence over this label's 13.
                var valueLabel = new Label
                {
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = formattedValue
                };
                Grid.SetColumn(valueLabel, 3);
                grid.Children.Add(valueLabel);

                // The grid is wrapped in a ViewCell because a cell-based list needs its template
                // to produce a Cell.
                return new ViewCell { View = grid };
            });
        }
    }
}
