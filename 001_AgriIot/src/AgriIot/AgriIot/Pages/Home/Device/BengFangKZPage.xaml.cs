/*
 * Fills a page with fixed sample data and draws it as a bound list of tile grids. The constructor
 * builds two SwitchLayout groups in nested loops, each holding two identical Item entries, and
 * hands the list to Stack_Layout through BindableLayout. The item template then builds one grid
 * per bound object in code and binds its labels and image by property name. Every grid shares one
 * tap handler.
 */
using System;
using System.Collections.Generic;
using AgriIot.Models;
using AgriIot.Services;
using AgriIot.Utils;
using AgriIot.ViewModels.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        public BengFangKZPage()
        {
            // Stack_Layout comes from the XAML, so InitializeComponent has to run before the
            // BindableLayout calls below use it.
            InitializeComponent();

            List<SwitchLayout> list = new List<SwitchLayout>();

            // One len bounds both loops, so this yields 2 groups with 2 items each, 4 items in
            // all; raising it to 3 would give 9.
            int len = 2;
            for(int i = 0; i<len; i++)
            {
                List<Item> Items = new List<Item>();

                for(int j =0;j< len; j++)
                {
                    // Every item gets the same literal values, so the tiles differ only in
                    // position.
                    Item item = new Item
                    {
                        Name = "7#出料泵",
                        Image = "BengFangKz.png",
                        Switch = true,
                        Value = "100",
                        FullValue = "大排",
                        UpdateTime = "02-18 09:13"
                    };
                    Items.Add(item);
                }

                // Both groups share the same Enterprise and Factory text and differ only in their
                // Items list.
                SwitchLayout switchLayout = new SwitchLayout()
                {
                    Enterprise = "油脂分厂",
                    Factory = "1#皂化燃烧系统",
                    Items = Items
                };
                list.Add(switchLayout);
            }

            // BindableLayout creates one templated child per entry of list, here the two
            // SwitchLayout objects, so the template below runs twice.
            BindableLayout.SetItemsSource(Stack_Layout, list);

            BindableLayout.SetItemTemplate(Stack_Layout, new DataTemplate(() =>
            {
                // With HeightRequest 100 and zero spacing, the fixed rows take 20 + 1 units and
                // the three star rows split the remaining 79, about 26.3 each.
                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(20, GridUnitType.Absolute)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Absolute)}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Absolute)}
                    }
                };
                // A new recognizer is made for each grid, and all of them feed text_Click.
                TapGestureRecognizer recognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                recognizer.Tapped += text_Click;
                grid.GestureRecognizers.Add(recognizer);
                {
                    Label nameLabel = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black
                    };
                    // The binding resolves "Name" against the grid's binding context, the object
                    // the template was created for.
                    nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                    Grid.SetRow(nameLabel, 0);
                    Grid.SetColumn(nameLabel, 0);
                    grid.Children.Add(nameLabel);

                    Image image = new Image();
                    // Row 1 is the fixed 20-unit row, which limits the image height.
                    image.SetBinding(Image.SourceProperty, new Binding("Image"));
                    Grid.SetRow(image, 1);
                    Grid.SetColumn(image, 0);
                    grid.Children.Add(image);

                    Label fullValueLabel = new Label
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.FromHex("32AC38"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 15
                    };
                    fullValueLabel.SetBinding(Label.TextProperty, new Binding("FullValue"));
                    Grid.SetRow(fullValueLabel, 2);
                    Grid.SetColumn(fullValueLabel, 0);
                    grid.Children.Add(fullValueLabel);

                    Label updateTimeLabel = new Label
                    {
                        FontSize = 12,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    updateTimeLabel.SetBinding(Label.TextProperty, new Binding("UpdateTime"));
                    Grid.SetRow(updateTimeLabel, 3);
                    Grid.SetColumn(updateTimeLabel, 0);
                    grid.Children.Add(updateTimeLabel);

                    // This fills the 1-unit second column across rows 0 to 3, and the 10-unit top
                    // and bottom margins keep it short of the tile edges.
                    StackLayout verticalLine = new StackLayout
                    {
                        Margin = new Thickness(0, 10, 0, 10),
                        BackgroundColor = Color.FromHex("EAEBEB")
                    };
                    Grid.SetRow(verticalLine, 0);
                    Grid.SetColumn(verticalLine, 1);
                    Grid.SetRowSpan(verticalLine, 4);
                    grid.Children.Add(verticalLine);

                    // Row 4 is the 1-unit row, and spanning both columns draws a separator under
                    // the whole tile.
                    StackLayout horizontalLine = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("EAEBEB")
                    };
                    Grid.SetRow(horizontalLine, 4);
                    Grid.SetColumn(horizontalLine, 0);
                    Grid.SetColumnSpan(horizontalLine, 2);
                    grid.Children.Add(horizontalLine);
                }

                return grid;
            }));
        }

        /// <summary>
        /// Shared Tapped handler for every grid the template builds, attached with one single-tap
        /// recognizer per grid.
        /// </summary>
        void text_Click(object sender, EventArgs e)
        {
           
        }
    }
}
