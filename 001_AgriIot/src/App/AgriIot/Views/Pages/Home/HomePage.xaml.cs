/*
 * Builds, in code rather than XAML, the visual cell for one device in the home page's list, laid
 * out as a two-row, two-column grid. Each visible value comes from a string-path binding to the
 * cell's BindingContext: DevImage, Name, Area, and the selection colours SelBgColor and
 * SelTextColor. Tapping the device image is routed to root.Shoubu_Clicked, so the template needs
 * root to be set before this method runs. ListCellTemplate only holds a HomePage reference and an
 * array of parent values for another cell kind.
 */
using System;
using Xamarin.Forms;
using AgriIot.Serve;
using System.Runtime.CompilerServices;
using AgriIot.Forms.Common;
using AgriIot.Models;
using AgriIot.Serve.Messages;
using AgriIot.Serve.Services;
using AgriIot.Forms.Helpers;
using AgriIot.Common;
using AgriIot.Forms.Controls;

namespace AgriIot.Pages.Home
{
    public partial class HomePage : ContentPage, IDataUpdatable
    {
        private sealed partial class DeviceCellTemplate
        {
            /// <summary>
            /// Returns a new grid on each call, so no controls are shared between cells. The
            /// binding paths are plain strings: if a model property is renamed without updating
            /// them, the binding fails quietly and that part of the cell stays blank.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                };
                // Two equal star rows put the name on top and the area below it. The fixed 55-unit
                // first column holds the image, and the second column takes the remaining width.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var background = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(-10),
                    CornerRadius = 4,
                    HasShadow = false,
                    BorderColor = Color.LightGray,
                };
                // The frame spans both rows and both columns so the whole cell takes the selection
                // background. It is added first, so every later child draws on top of it.
                Grid.SetRow(background, 0);
                Grid.SetColumn(background, 0);
                Grid.SetRowSpan(background, 2);
                Grid.SetColumnSpan(background, 2);
                background.SetBinding(VisualElement.BackgroundColorProperty, "SelBgColor");
                grid.Children.Add(background);

                // A fully transparent background lets the frame's SelBgColor show behind the
                // image.
                var deviceImage = new ImageButton
                {
                    Padding = new Thickness(0, 10),
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Scale = 0.9,
                    Aspect = Aspect.AspectFit,
                };
                Grid.SetRow(deviceImage, 0);
                Grid.SetColumn(deviceImage, 0);
                Grid.SetRowSpan(deviceImage, 2);
                deviceImage.SetBinding(ImageButton.SourceProperty, "DevImage");
                // root must already be assigned when this line runs, or subscribing the handler
                // throws.
                deviceImage.Clicked += root.Shoubu_Clicked;
                grid.Children.Add(deviceImage);

                var nameLabel = new Label
                {
                    Margin = new Thickness(0, 4, 13, 0),
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextColorProperty, "SelTextColor");
                grid.Children.Add(nameLabel);

                var areaLabel = new Label
                {
                    Margin = new Thickness(0, 0, 13, 4),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(areaLabel, 1);
                Grid.SetColumn(areaLabel, 1);
                areaLabel.SetBinding(Label.TextColorProperty, "SelTextColor");
                // A formatted string joins a fixed caption span with a span bound to Area, so only
                // the number changes from device to device.
                var areaValue = new Span();
                areaValue.SetBinding(Span.TextProperty, "Area");
                var areaText = new FormattedString();
                areaText.Spans.Add(new Span { Text = "面积:" });
                areaText.Spans.Add(areaValue);
                areaLabel.FormattedText = areaText;
                grid.Children.Add(areaLabel);

                return grid;
            }
        }

        private sealed partial class ListCellTemplate
        {
            /// <summary>
            /// Fields shared with ListCellTemplate's other partial parts, which are expected to
            /// assign them.
            /// </summary>
            internal object[] parentValues;
            internal HomePage root;
        }
    }
}
