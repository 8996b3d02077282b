/*
 * Builds the row layouts for two list views on this page. One is for selected points: device name,
 * point name and a remove button. The other shows only a name. Each row's labels are bound to
 * DeviceName or Name on the row's item, and every remove button reports clicks to
 * RemovePoin_Tapped.
 */
using AgriIot.Serve;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class AddProgramLGPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// 已选点位列表的行模板
        /// </summary>
        /// <returns></returns>
        private DataTemplate CreatePointItemTemplate()
        {
            // The factory lambda runs once per cell, so each row gets its own grid, labels and
            // button rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // The two star columns share equally whatever width the fixed 50-wide button
                // column leaves; for example, a 370-wide grid minus 20 padding and 50 gives each
                // label column 150.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var deviceLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // Bindings use property names as strings, so the row's item must expose DeviceName
                // and Name; a renamed property leaves the label blank without a compile error.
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
                // All rows share one handler; the sender's BindingContext holds the tapped row's
                // item.
                removeButton.Clicked += RemovePoin_Tapped;
                Grid.SetColumn(removeButton, 2);
                grid.Children.Add(removeButton);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// 选择列表的行模板
        /// </summary>
        /// <returns></returns>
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
                nameLabel.SetBinding(Label.TextProperty, "Name");

                return new ViewCell { View = nameLabel };
            });
        }
    }
}
