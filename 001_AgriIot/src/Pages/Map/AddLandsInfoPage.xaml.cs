/*
 * Builds the row templates for the lists on the land-info page: one row per device bound to the
 * land, with a remove button, and one row that shows only a name. Each template binds its labels
 * by property name to whatever item the list assigns to the cell. Every remove button in every row
 * is wired to the same RemovePoin_Tapped handler.
 */
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages\\Map\\AddLandsInfoPage.xaml")]
    public partial class AddLandsInfoPage : ContentPage
    {
        // Row of a device bound to the land, with a button that removes it.
        private DataTemplate CreateLandDeviceTemplate()
        {
            // The factory lambda runs for each item the list shows, so every row gets its own
            // grid, labels and button instead of sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // The two star columns split equally whatever width the fixed 50-unit button
                // column leaves; on a 370-wide row less 20 of padding, 350 minus 50 leaves 300, so
                // each label column gets 150.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var deviceNameLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path is looked up by name on each row's BindingContext, so an item without a
                // DeviceName property leaves this label blank rather than throwing.
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetColumn(deviceNameLabel, 0);
                grid.Children.Add(deviceNameLabel);

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                var removeButton = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile("jianhao.png"),
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                // All rows share this one handler, so it can tell which device was clicked only
                // from the sender it receives, for example through that button's BindingContext.
                removeButton.Clicked += RemovePoin_Tapped;
                Grid.SetColumn(removeButton, 2);
                grid.Children.Add(removeButton);

                return new ViewCell { View = grid };
            });
        }

        // Row showing only an item's name.
        private DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // This binds the same Name path as the device row's second column, so any item
                // with a Name property can use this template.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                return new ViewCell { View = nameLabel };
            });
        }
    }
}
