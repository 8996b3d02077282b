/*
 * Builds, in code rather than XAML, the list cell that shows one record on the fertigation
 * statistics page. The cell has a name header above a details panel, and each detail row binds a
 * record property by path, so one template serves every item. The details panel is registered
 * under the name "slFold" in a name scope set on the cell, so code that holds the cell can look it
 * up by name.
 */
using AgriIot.Common;
using AgriIot.Controls;
using AgriIot.Helpers;
using AgriIot.Model;
using AgriIot.Pages.Details;
using AgriIot.Pages.Home.RongqiJi.WangluoJi.Page.KaiGuanJi;
using AgriIot.Platforms.Maps;
using AgriIot.Serve;
using AgriIot.ViewModels;
using AgriIot.Views;
using GalaSoft.MvvmLight.Command;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
    /// <summary>
    /// 水肥机数据统计
    /// </summary>
    public partial class DRANORODataStatisticPage : ContentPage, IDataUpdatable
    {
        private sealed class RecordTemplateLoader
        {
            /// <summary>
            /// Each call builds a new ViewCell with its own views, so no views are shared between
            /// rows. The result is returned as object, as a data template factory expects.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 8),
                    BackgroundColor = Color.White,
                    RowSpacing = 0
                };
                // A 50-unit header row sits above a star row that takes the remaining height. The
                // two equal star columns are spanned by both children.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(10, 0, 0, 0),
                    FontSize = 14,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 2);
                grid.Children.Add(nameLabel);

                var foldLayout = new StackLayout { Spacing = 0, StyleId = "slFold" };
                Grid.SetRow(foldLayout, 1);
                Grid.SetColumn(foldLayout, 0);
                Grid.SetColumnSpan(foldLayout, 2);

                // The scope must be attached to the cell itself; otherwise a by-name lookup from
                // the cell would not find the registered panel. StyleId carries the same "slFold"
                // string.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("slFold", foldLayout);

                // A 1-unit grey divider, inset 10 on the left, separates the header from the
                // details.
                foldLayout.Children.Add(new StackLayout
                {
                    HeightRequest = 1,
                    Margin = new Thickness(10, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                });

                var startTimeText = new FormattedString();
                startTimeText.Spans.Add(CreateBoundSpan("StartTime"));
                // Unlike the labels made by CreateValueLabel, this label sets no TextColor, so
                // start time uses the default text color.
                var startTimeLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = startTimeText
                };
                Grid.SetRow(startTimeLabel, 2);
                foldLayout.Children.Add(CreateDetailRow("开始时间", startTimeLabel));

                foldLayout.Children.Add(CreateDetailRow("灌溉时长",
                    CreateValueLabel(CreateBoundSpan("StrTimeSpan"))));
                // The F1 format keeps one decimal, so a Flow of 12.345 shows as "12.3", and the
                // extra span makes it "12.3(m³)".
                foldLayout.Children.Add(CreateDetailRow("灌溉量",
                    CreateValueLabel(CreateBoundSpan("Flow", "{0:F1}"), new Span { Text = "(m³)" })));
                foldLayout.Children.Add(CreateDetailRow("设计灌溉量",
                    CreateValueLabel(CreateBoundSpan("DesignFlow", "{0:F1}"), new Span { Text = "(m³)" })));
                foldLayout.Children.Add(CreateDetailRow("湿度",
                    CreateValueLabel(CreateBoundSpan("Humidity"))));
                foldLayout.Children.Add(CreateDetailRow("停止原因",
                    CreateValueLabel(CreateBoundSpan("StopReason"))));
                foldLayout.Children.Add(CreateDetailRow("灌溉模式",
                    CreateValueLabel(CreateBoundSpan("IrrigateMode"))));

                grid.Children.Add(foldLayout);
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Builds a fixed 40-unit row with the title on the left. The value label's
            /// EndAndExpand pushes it to the right edge, with 10 units of padding on each side.
            /// </summary>
            private static StackLayout CreateDetailRow(string title, Label valueLabel)
            {
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 0, 10, 0),
                    HeightRequest = 40
                };
                row.Children.Add(new Label
                {
                    Text = title,
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center
                });
                row.Children.Add(valueLabel);
                return row;
            }

            /// <summary>
            /// Spans are appended in argument order to make one FormattedString. With no spans, the
            /// label shows empty text.
            /// </summary>
            private static Label CreateValueLabel(params Span[] spans)
            {
                var text = new FormattedString();
                foreach (var span in spans)
                {
                    text.Spans.Add(span);
                }
                return new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = text
                };
            }

            /// <summary>
            /// The path is resolved against the cell's BindingContext, which is the record item. A
            /// null format shows the value's plain string form.
            /// </summary>
            private static Span CreateBoundSpan(string path, string stringFormat = null)
            {
                var span = new Span();
                span.SetBinding(Span.TextProperty, new Binding(path, stringFormat: stringFormat));
                return span;
            }
        }
    }
}
