/*
 * Shows a plant-condition page whose binding context is the presentation helper returned by the
 * SignalR repository. It also builds a per-item cell template: a fixed-height grid showing a name,
 * an image, a value coloured by the item, and an update time, with thin grey dividers on the right
 * and bottom edges. Tapping a cell writes the item's "OnText" extended attribute to the console.
 */
using AgriIot.Controls;
using AgriIot.Models;
using AgriIot.Services.Modrators.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using AgriIot.Services.Repositories.Interfaces;
using AgriIot.Services.DataConversionServices;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Services.UnifiedMsgHandleServices;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
        public PlantConditionPage()
        {
            InitializeComponent();
           // InitializeComponent runs first, so the XAML-declared elements exist before the
           // binding context is set and their bindings resolve against the presentation helper.
           presentation= SimpleIoc.Default.GetInstance<ISignalrRepository>().GetPresentationHelper();
            BindingContext = presentation;
        }

        DataTemplate CreatePlantItemTemplate()
        {
            // The factory runs once per displayed item, so each item gets its own grid, labels and
            // tap recognizer, and the bindings resolve against that item.
            return new DataTemplate(() =>
            {
                // With zero spacing and a 100 height, the 20-unit image row and the 1-unit divider
                // row leave 79 units, which the three star rows share equally, about 26.3 each.
                // Column 1 is only 1 unit wide and holds the vertical divider.
                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = new GridLength(1) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(1) }
                    }
                };

                // The recognizer sits on the grid itself, so the tap handler receives the grid as
                // sender, which it relies on.
                TapGestureRecognizer tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGesture.Tapped += text_Click;
                grid.GestureRecognizers.Add(tapGesture);

                Label nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, "Image");
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                Label valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The value text and its colour come from two separate item properties,
                // BooleanLamp and ValueColor.
                valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
                valueLabel.SetBinding(Label.TextColorProperty, "ValueColor");
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                grid.Children.Add(valueLabel);

                Label updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 0);
                grid.Children.Add(updateTimeLabel);

                // Spanning rows 0 to 3 in the 1-unit column, with 10-unit top and bottom margins,
                // this gives a vertical line that stops short of the cell's edges.
                StackLayout verticalSeparator = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                Grid.SetRow(verticalSeparator, 0);
                Grid.SetColumn(verticalSeparator, 1);
                Grid.SetRowSpan(verticalSeparator, 4);
                grid.Children.Add(verticalSeparator);

                // Placed in the 1-unit bottom row and spanning both columns, this forms the bottom
                // divider under the whole cell.
                StackLayout horizontalSeparator = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                Grid.SetRow(horizontalSeparator, 4);
                Grid.SetColumn(horizontalSeparator, 0);
                Grid.SetColumnSpan(horizontalSeparator, 2);
                grid.Children.Add(horizontalSeparator);

                return grid;
            });
        }

        /// <summary>
        /// Expects sender to be a template grid whose binding context is a PlantBaseViewModel
        /// carrying an "OnText" entry in ExtendedAttributes.
        /// </summary>
        void text_Click(Object sender, EventArgs e)
        {
            Console.WriteLine(" [Extended] " + (((Grid)sender).BindingContext as PlantBaseViewModel).ExtendedAttributes["OnText"]);

        }
    }
}
