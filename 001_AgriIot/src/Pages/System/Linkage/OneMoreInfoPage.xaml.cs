/*
 * Builds, in code, the row template for a list of points. Each row is a two-row, three-column
 * grid: a check box on the left, DeviceName above DeviceComCode in the middle, and Name centred on
 * the right. Every check box the template creates sends CheckedChanged to
 * Point_CheckBox_CheckedChanged.
 */
using AgriCloudLib.HttpService;
using AgriIot.Model;
using AgriIot.Model.MqttMsg;
using AgriIot.Pages.Comm;
using AgriIot.Service.LetLinkage;
using AgriIot.Service.LetLocalMode;
using AgriIot.Service.LetMssage;
using AgriIot.Service.LetSoft;
using AgriIot.Service.NewLibrary;
using AgriIot.Service.PubAndSub;
using AgriIot.Service.PubMsg;
using AgriIot.StaticModel;
using AgriIot.ToolHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneMoreInfoPage : ContentPage
    {
        private DataTemplate CreatePointItemTemplate()
        {
            // The factory runs once for each row that is created, so every row gets its own
            // controls and handler subscription. The bindings resolve against that row's
            // BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The first column is a fixed 40 units for the check box. The two star columns
                // split the remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Each new row starts unchecked no matter what item it shows. The box is scaled to
                // 1.2 on iOS only.
                var checkBox = new CheckBox
                {
                    IsChecked = false,
                    Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1.0,
                    Color = Color.FromRgb(50, 172, 56)
                };
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                // Spanning both rows centres the box vertically against the two stacked labels.
                Grid.SetRowSpan(checkBox, 2);
                checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                var deviceNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                // Binding paths are plain strings, so a property missing from the item leaves the
                // label empty instead of causing a compile error.
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceNameLabel);

                var deviceComCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceComCodeLabel, 1);
                Grid.SetColumn(deviceComCodeLabel, 1);
                deviceComCodeLabel.SetBinding(Label.TextProperty, "DeviceComCode");
                grid.Children.Add(deviceComCodeLabel);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                // Spanning both rows centres Name beside the name and code pair.
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // The grid is wrapped as the View of a ViewCell, which is the cell type that list
                // templates return.
                return new ViewCell { View = grid };
            });
        }
    }
}
