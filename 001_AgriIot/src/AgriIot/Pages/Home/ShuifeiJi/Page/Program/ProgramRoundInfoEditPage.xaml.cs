/*
 * Builds a page whose constructor loads its XAML layout and which can build a list row template in
 * code. Each row shows a device name and a point name side by side with a remove button. A click
 * on that button goes to this page's RemovePoin_Tapped handler, so the template is tied to this
 * page instance.
 */
using AgriIot.ApiService;
using AgriIot.Common;
using AgriIot.ViewManager;
using AgriIot.Views;
using AgriIot.WebSocket;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramRoundInfoEditPage : ContentPage
    {
        public ProgramRoundInfoEditPage()
        {
            // Loads the compiled XAML layout; it must run before any element named in the XAML is
            // used.
            InitializeComponent();
        }

        private DataTemplate CreateDevicePointTemplate()
        {
            // The factory runs once per created cell, so each row gets its own grid, labels and
            // button, and its bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // The two star columns split equally what remains after the fixed 50-unit button
                // column; a 350-wide row minus 20 padding gives each text column 140.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var deviceLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // Binding by name means a row item without DeviceName leaves the label empty
                // rather than throwing.
                deviceLabel.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetColumn(deviceLabel, 0);
                grid.Children.Add(deviceLabel);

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
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                // Every row shares one handler, so the sender's inherited binding context is what
                // ties a click to its row's item.
                removeButton.Clicked += RemovePoin_Tapped;
                Grid.SetColumn(removeButton, 2);
                grid.Children.Add(removeButton);

                return new ViewCell { View = grid };
            });
        }
    }
}
