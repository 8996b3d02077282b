/*
 * Builds one list cell showing a device point: a checkbox, the device name and code, and a name.
 * The cell is a two-row, three-column grid. The checkbox sits on the left, spanning both rows.
 * Device name and code are stacked in the middle, and the name is centered on the right. The
 * labels take their text from bindings on the cell's binding context, and checkbox changes go to
 * the page's Point_CheckBox_CheckedChanged handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program {
	
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\Home\\ShuifeiJi\\Page\\Program\\ProgramTimeLenPage.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage {

        private ViewCell CreatePointCell() {
            var grid = new Grid {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Two equal star rows let the device name and code stack in the middle column, while
            // the checkbox and the name span both rows.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // A fixed 40-unit column holds the checkbox, and the remaining width is split evenly
            // between columns 1 and 2.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var checkBox = new CheckBox {
                IsChecked = false,
                Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1.0,
                Color = new Color(0.19607843458652496, 0.6745098233222961, 0.21960784494876862, 1)
            };
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            Grid.SetRowSpan(checkBox, 2);
            // Every cell built here attaches the same page handler. IsChecked starts false and is
            // not bound, so the checked state lives only in the control.
            checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
            grid.Children.Add(checkBox);

            var deviceNameLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The binding path is resolved against the cell's binding context at runtime. A
            // missing property leaves the label empty rather than throwing.
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            Grid.SetRow(deviceNameLabel, 0);
            Grid.SetColumn(deviceNameLabel, 1);
            grid.Children.Add(deviceNameLabel);

            var deviceCodeLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
            Grid.SetRow(deviceCodeLabel, 1);
            Grid.SetColumn(deviceCodeLabel, 1);
            grid.Children.Add(deviceCodeLabel);

            var nameLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            // The row span of 2 and the centered alignment keep Name vertically centered across
            // the full cell height.
            Grid.SetRowSpan(nameLabel, 2);
            grid.Children.Add(nameLabel);

            return new ViewCell { View = grid };
        }
    }
}
