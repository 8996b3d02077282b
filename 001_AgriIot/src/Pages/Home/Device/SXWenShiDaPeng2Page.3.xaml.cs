using AgriIot.Bll;
using AgriIot.Common;
using AgriIot.DAL.Entities;
using AgriIot.Views;
using Plugin.Segmented;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng2Page : ContentPage
    {
    }
}
