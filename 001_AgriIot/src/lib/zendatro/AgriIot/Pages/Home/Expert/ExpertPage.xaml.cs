/*
 * Sets up the expert page's layout once it has been created from its markup. It removes the
 * spacing of the grow_model grid and gives the pest_coll and ill_coll collections item templates
 * built in code. Each row is a 50-unit-high grid of three labels. Only the middle label is bound
 * to the item's Name; the two 1-unit side labels have no binding and only show their tinted
 * backgrounds. The two templates differ in one way: in the pest_coll row, the left label is
 * hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using AgriIot.Models;
using AgriIot.Utils;
using GalaSoft.MvvmLight.Messaging;
using System.Net.Http;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Badge.Abstractions;
using System.Timers;
using Plugin.SimpleAudioPlayer;
using AgriIot.Models.Annotation;

namespace AgriIot.Pages.Home.Expert
{
    public partial class ExpertPage : ContentPage
    {
        
        public ExpertPage()
        {
            // This must come first, because grow_model, pest_coll and ill_coll are only assigned
            // by InitializeComponent; touching them earlier would throw a NullReferenceException.
            InitializeComponent();
            // Both spacings are set to zero so that no gaps appear between the cells of
            // grow_model.
            grow_model.RowSpacing = grow_model.ColumnSpacing = 0;
            // The factory runs once for each row control the collection creates, so every row gets
            // its own new grid and labels. The bindings resolve against the row's item.
            pest_coll.ItemTemplate = new DataTemplate(() =>
            {
                // The grid's background has alpha 0, so it is transparent and the page shows
                // through wherever no label paints.
                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 50,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };

                // A plain number turns into an absolute GridLength, so each side column is exactly
                // 1 unit wide. The star column between them takes all the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                // This label has no binding and hidden state, so column 0 keeps its 1-unit width
                // but shows the transparent grid instead of the tint.
                Label name = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = new Color(223d / 255, 235d / 255, 223d / 255, 1),
                    IsVisible = false,
                };
                Grid.SetColumn(name, 0);
                grid.Children.Add(name);

                Label score = new Label
                {
                    FontSize = 13,
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = new Color(0, 0, 0, 0),
                };

                // "Name" is looked up on each item by reflection. If an item has no such property,
                // the label stays empty instead of throwing.
                score.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(score, 1);
                grid.Children.Add(score);
                // This right-hand label has no text and acts only as a 1-unit tinted strip at the
                // row's edge.
                Label describe = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = new Color(223d / 255, 235d / 255, 223d / 255, 1),
                };
                Grid.SetColumn(describe, 2);
                grid.Children.Add(describe);
                return grid;
            });

            // This builds the same row as the pest_coll template above, except that the left label
            // here stays visible, so tinted strips appear on both sides.
            ill_coll.ItemTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 50,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                Label name = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = new Color(223d / 255, 235d / 255, 223d / 255, 1),
                };
                Grid.SetColumn(name, 0);
                grid.Children.Add(name);

                Label score = new Label
                {
                    FontSize = 13,
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = new Color(0, 0, 0, 0),
                };

                // The middle label shows only the item's Name, the same as in the pest_coll rows.
                score.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(score, 1);
                grid.Children.Add(score);
                Label describe = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = new Color(223d / 255, 235d / 255, 223d / 255, 1),
                };

                Grid.SetColumn(describe, 2);
                grid.Children.Add(describe);
                return grid;
            });

        }
        
    }
}
