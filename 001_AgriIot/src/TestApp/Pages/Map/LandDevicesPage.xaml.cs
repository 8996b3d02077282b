using AgriIot.ViewModel.Login;
using IOTPlatform.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDevicesPage : ContentPage, AgriIot.Serve.IDataUpdatable
    {
    }
}
