/*
 * Builds the per-item cell view for ChuShuiGuanPage in code and declares ChuShuiGuanModel, which
 * holds PointDataModel values. Each label and the image bind to properties of the cell's
 * BindingContext by name, so the bound item must expose Name, Image, BooleanLamp, ValueColor and
 * UpdateTime. Tapping anywhere in the cell runs the page's text_Click handler.
 */
using AgriIot.DataLogic;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    public partial class ChuShuiGuanPage : ContentPage
    {
        /// <summary>
        /// Returns a new Grid on every call, so each cell gets its own controls and bindings.
        /// Binding paths are plain strings checked only at runtime, and a wrong name leaves that
        /// control empty rather than throwing.
        /// </summary>
        private View LoadItemTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 100
            };
            // After the fixed 20 and 1 unit rows, rows 0, 2 and 3 share what is left of the 100
            // high cell equally, about (100 - 21) / 3 ≈ 26.3 each, because spacing is zero.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The 1 unit column holds the vertical divider to the right of the content.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            // The recognizer sits on the whole grid, so taps on labels, the image or the dividers
            // all reach text_Click.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += text_Click;
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var image = new Image();
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            image.SetBinding(Image.SourceProperty, "Image");
            grid.Children.Add(image);

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            Grid.SetRow(valueLabel, 2);
            Grid.SetColumn(valueLabel, 0);
            // Text and colour come from the same item, so the value and its colour change
            // together.
            valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
            valueLabel.SetBinding(Label.TextColorProperty, "ValueColor");
            grid.Children.Add(valueLabel);

            var timeLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(timeLabel, 3);
            Grid.SetColumn(timeLabel, 0);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            var verticalLine = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.FromHex("#EAEBEB")
            };
            // Spans rows 0 to 3, and the top and bottom margins of 10 keep it short of the cell
            // edges.
            Grid.SetRow(verticalLine, 0);
            Grid.SetColumn(verticalLine, 1);
            Grid.SetRowSpan(verticalLine, 4);
            grid.Children.Add(verticalLine);

            var horizontalLine = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EAEBEB")
            };
            // Fills the 1 unit bottom row across both columns to separate cells.
            Grid.SetRow(horizontalLine, 4);
            Grid.SetColumn(horizontalLine, 0);
            Grid.SetColumnSpan(horizontalLine, 2);
            grid.Children.Add(horizontalLine);

            return grid;
        }
    }

    /// <summary>
    /// Groups a list of point data with one PointDataModel for each control, including
    /// AutoHandleControl.
    /// </summary>
    public class ChuShuiGuanModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<PointDataModel> NormalModel { get; set; }

        public PointDataModel BuShuiFaControlModel { get; set; }
        public PointDataModel PaiWuFaControlModel { get; set; }
        public PointDataModel FangShuiFaControlModel { get; set; }
        public PointDataModel ZengyaBengControlModel { get; set; }
        public PointDataModel PangluFaControlModel { get; set; }

        public PointDataModel AutoHandleControl { get; set; }
    }
}
