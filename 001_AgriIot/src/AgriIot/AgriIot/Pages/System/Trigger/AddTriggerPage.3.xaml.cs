/*
 * Builds two row templates for list views on this page: one centred label showing an item's Name,
 * and a two-line device row. Each method returns a DataTemplate whose factory lambda runs once per
 * created cell, so every row gets its own fresh controls instead of sharing one instance. Binding
 * paths are strings resolved against each item when it is displayed, so items need public Name,
 * DeviceName and DeviceCode properties for their text to appear.
 */
using AgriIot.Pages.DataModal.StringListModal;
using AgriIot.Services;
using AgriIot.Views;
using AgriIot.Views.Button;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTriggerPage : ContentPage
    {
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
                // CenterAndExpand lets the label take the cell's spare width and sit centred
                // within it.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                return new ViewCell { View = nameLabel };
            });
        }

        private DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The two equal star rows split the cell height in half, giving one line to the
                // device name and one to its code.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Column 0 is a fixed 40-unit gutter that holds no child, leaving blank space at
                // the left. The two star columns share the remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var deviceNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceNameLabel);

                var deviceCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceCodeLabel, 1);
                Grid.SetColumn(deviceCodeLabel, 1);
                deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
                grid.Children.Add(deviceCodeLabel);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                // Spanning both rows centres Name vertically beside the two stacked device lines.
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                return new ViewCell { View = grid };
            });
        }
    }
}
