/*
 * Builds the item template for a list on the home page: each item is shown as a fixed-height
 * two-row grid, with an image above a centred black caption, both bound to properties of the item.
 */
using AgriIot.Models.Dao;
using AgriIot.Models.Dto;
using AgriIot.Pages.Category.SubDashboardPage;
using AgriIot.Pages.Public;
using AgriIot.Serve;
using AgriIot.Utils;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Each call returns a new template, and its factory builds a fresh grid per item, so the
        /// bindings resolve against whichever item becomes that grid's BindingContext.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The image row is 50 units high and the caption row 20, so each item is 70 units
                // tall; the single star column takes the full width.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(50) },
                        new RowDefinition { Height = new GridLength(20) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // These attached values only take effect if this grid is placed inside a parent
                // Grid.
                Grid.SetRow(grid, 0);
                Grid.SetColumn(grid, 0);

                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 3, 0, 0)
                };
                // If the item has no "Images" property, the binding does not throw and the image
                // stays empty.
                image.SetBinding(Image.SourceProperty, "Images");
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(label, 1);
                Grid.SetColumn(label, 0);
                grid.Children.Add(label);

                // This grid is the root view of each generated item.
                return grid;
            });
        }
    }
}
