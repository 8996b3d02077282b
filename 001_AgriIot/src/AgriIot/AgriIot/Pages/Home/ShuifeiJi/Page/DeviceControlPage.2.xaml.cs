/*
 * Builds the device list rows for the device control page as a code-built row template rather than
 * XAML. The constructor loads the page's XAML and sets its title. CreateDeviceItemTemplate returns
 * a DataTemplate whose factory builds a grid for each row. The grid's views bind by property name
 * to the row's data item: DevImage, IsOnline, Name, LastDate, DeviceType, ComCode, PowerImage,
 * PowerTitle, SignalImage and SignalTitle. The template reads no page state.
 */
using AgriIot.Api.Home;
using AgriIot.Models.Home;
using AgriIot.MsgModels.Home;
using AgriIot.Pages.Popup.ShuiFeiJiControl;
using AgriIot.Pages.Popup.YinliControl;
using AgriIot.Pages.Popup.ZhishaoControl;
using AgriIot.Plugin;
using AgriIot.ViewModels.Home.ShuifeiJi;
using AgriIot.ViewModels.ShuifeiJi.Poup;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        public DeviceControlPage()
        {
            InitializeComponent();

            // The title is set after InitializeComponent, so it overrides any title the XAML
            // assigns.
            this.Title = "设备控制";
        }

        /// <summary>
        /// Static because the template captures nothing from the page; every binding resolves
        /// against the item each cell is given as its BindingContext.
        /// </summary>
        private static DataTemplate CreateDeviceItemTemplate()
        {
            // Xamarin.Forms calls this factory once per cell it creates, so each row gets its own
            // view tree and the views are never shared between rows.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 10),
                    HeightRequest = 80,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // There are two fixed rows, 30 then 40 units tall. The name and the device type go
                // in the top row; the state block and the last date go in the bottom row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                // Column 0 is 48 units wide for the picture. The two star columns split the
                // remaining width equally, so on a 360-unit-wide row with 10 padding on each side
                // each gets (340 - 48) / 2 = 146.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Device picture with the online indicator
                var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // Spanning both rows lets the picture centre vertically across the full 70 units
                // of row height.
                Grid.SetRowSpan(imageLayout, 2);

                var devImage = new Image { Aspect = Aspect.AspectFit };
                // With AbsoluteLayoutFlags.All the bounds (0, 0, 1, 1) are proportional, so the
                // picture fills the whole layout.
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(devImage);

                var onlineDot = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With no flags these bounds are plain units, so the 10 by 10 dot starts at x 39,
                // near the right edge of the 48-unit picture column, at its top.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot appears only while the item's IsOnline is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);

                grid.Children.Add(imageLayout);

                var nameLabel = new Label
                {
                    Margin = new Thickness(10, 0),
                    IsEnabled = false,
                    FontSize = 16,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var lastDateLabel = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };
                // HorizontalOptions and VerticalOptions set to End pin the date to the
                // bottom-right corner of the third column.
                Grid.SetRow(lastDateLabel, 1);
                Grid.SetColumn(lastDateLabel, 2);
                lastDateLabel.SetBinding(Label.TextProperty, "LastDate");
                grid.Children.Add(lastDateLabel);

                var deviceTypeLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#23AC38"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // The device type shares the right column with the date, one row above it.
                Grid.SetRow(deviceTypeLabel, 0);
                Grid.SetColumn(deviceTypeLabel, 2);
                deviceTypeLabel.SetBinding(Label.TextProperty, "DeviceType");
                grid.Children.Add(deviceTypeLabel);

                // Code, power and signal state
                var stateGrid = new Grid
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetRow(stateGrid, 1);
                Grid.SetColumn(stateGrid, 1);
                stateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                stateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var comCodeLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(comCodeLabel, 0);
                Grid.SetColumn(comCodeLabel, 0);
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
                stateGrid.Children.Add(comCodeLabel);

                // At Scale 0.5 the icon draws at half size but keeps its full layout box; the -8
                // left margin pulls it back toward the left edge.
                var powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-8, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The power image, power label, signal image and signal label all share row 1,
                // column 0. Margins and horizontal options keep them from overlapping.
                Grid.SetRow(powerImage, 1);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");
                stateGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    Margin = new Thickness(25, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The 25-unit left margin puts the power text just right of the shrunken power
                // icon.
                Grid.SetColumn(powerLabel, 0);
                Grid.SetRow(powerLabel, 1);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                stateGrid.Children.Add(powerLabel);

                // Centred with a 15-unit right margin, the signal icon sits just left of the
                // cell's middle.
                var signalImage = new Image
                {
                    Scale = 0.7,
                    Margin = new Thickness(0, 0, 15, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(signalImage, 1);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");
                stateGrid.Children.Add(signalImage);

                // Centred with a 20-unit left margin, the signal text lands just right of the
                // signal icon.
                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(20, 0, 0, 0)
                };
                Grid.SetRow(signalLabel, 1);
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                stateGrid.Children.Add(signalLabel);

                grid.Children.Add(stateGrid);

                // Wrapping the grid in a ViewCell gives the list the cell type its template
                // expects.
                return new ViewCell { View = grid };
            });
        }
    }
}
