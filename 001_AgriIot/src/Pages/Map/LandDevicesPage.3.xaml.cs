using AgriIot.Models;
using AgriIot.Services;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDevicesPage : ContentPage, IDataUpdatable
    {
    }
}
