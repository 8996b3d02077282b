/*
 * Supplies a list cell template for this statistics page, where each row shows one centered,
 * black, 14-point label bound to the row item's Name.
 */
using AgriIot.Http;
using AgriIot.Serve;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANORODataStatisticPage : ContentPage,IDataUpdatable
    {
        private static DataTemplate CreateNameCellTemplate()
        {
            // The factory lambda runs for each cell created, so every row gets its own label.
            return new DataTemplate(() =>
            {
                var lbl_name = new Label
                {
                    StyleId = "lbl_name",
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path is resolved against each row's binding context.
                lbl_name.SetBinding(Label.TextProperty, "Name");
                return new ViewCell { View = lbl_name };
            });
        }
    }
}
