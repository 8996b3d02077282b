/*
 * Builds the row template for a list of selected points. Each row shows a device name and a point
 * name taken from the row's bound item, plus a remove button wired to the page's RemovePoin_Tapped
 * handler. The factory runs for each created cell, so every row gets its own grid, labels and
 * button.
 */
namespace AgriIot.Pages.System.Linkage
{
    using AgriIot.Models.Domain;
    using AgriIot.Resx;
    using AgriIot.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        private DataTemplate CreateSelectedPointTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The two star columns split evenly what remains after the 50-unit button column
                // and the 20 units of horizontal padding. A 350-wide row leaves 280, so each label
                // gets 140.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

                var deviceLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // The binding path is resolved against the row item, which is the cell's binding
                // context.
                deviceLabel.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetColumn(deviceLabel, 0);
                grid.Children.Add(deviceLabel);

                var pointLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                pointLabel.SetBinding(Label.TextProperty, "PointName");
                Grid.SetColumn(pointLabel, 1);
                grid.Children.Add(pointLabel);

                var removeButton = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                // The handler is attached inside the factory so each row's button gets it, and the
                // button inherits that row's item as its BindingContext.
                removeButton.Clicked += RemovePoin_Tapped;
                Grid.SetColumn(removeButton, 2);
                grid.Children.Add(removeButton);

                return new ViewCell { View = grid };
            });
        }
    }
}
