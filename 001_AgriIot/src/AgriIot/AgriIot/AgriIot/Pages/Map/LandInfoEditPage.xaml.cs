/*
 * Builds the row template for a list of points: each row is a grid that shows a device name and
 * device code stacked on the left, a name in the middle, and a remove button on the right whose
 * click goes to RemovePoin_Tapped.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandInfoEditPage : ContentPage
    {
        private ViewCell CreatePointCell()
        {
            // Zero spacing keeps the two stacked labels tight; the only inset is 10 units on the
            // left and right.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 0, 10, 0)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The two star columns share whatever the 50-unit button column leaves; for a 300-wide
            // row, 300 − 20 padding − 50 = 230, so each column gets 115.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var deviceNameLabel = new Label
            {
                MaxLines = 1,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            // Bindings resolve against the row's item, so the item needs DeviceName, DeviceCode
            // and Name properties; a missing one leaves its label blank.
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            Grid.SetRow(deviceNameLabel, 0);
            Grid.SetColumn(deviceNameLabel, 0);
            grid.Children.Add(deviceNameLabel);

            var deviceCodeLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
            Grid.SetRow(deviceCodeLabel, 1);
            Grid.SetColumn(deviceCodeLabel, 0);
            grid.Children.Add(deviceCodeLabel);

            var nameLabel = new Label
            {
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            // Spanning both rows centres the name vertically across the two stacked device labels.
            Grid.SetRowSpan(nameLabel, 2);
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
            // The button inherits the row's item as its BindingContext, so the sender carries that
            // row's data.
            removeButton.Clicked += RemovePoin_Tapped;
            Grid.SetRow(removeButton, 0);
            Grid.SetColumn(removeButton, 2);
            Grid.SetRowSpan(removeButton, 2);
            grid.Children.Add(removeButton);

            return new ViewCell { View = grid };
        }
    }
}
