using AgriIot.Db.Services;
using AgriIot.Dto.DravoNix;
using AgriIot.Shared.Models;
using AgriIot.Utils;
using AgriIot.Views;
using Plugin.Segmented;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng2Page : ContentPage
    {

    }
}
