/*
 * Builds the page, then asynchronously loads the result of the device service's GetDeviceCount and
 * assigns it as BindingContext, so XAML bindings show it once loaded.
 */
using AgriIot.Config;
using AgriIot.Enum;
using AgriIot.Helpers;
using AgriIot.Model;
using AgriIot.Services;
using AgriIot.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceManagePage : ContentPage
    {
        IDeviceService service = new DeviceService();

        public DeviceManagePage()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before the data arrives.
            GetDataAsync();
        }
        public async void GetDataAsync()
        {
                // Until this completes, BindingContext stays unset.
                BindingContext = await service.GetDeviceCount();
        }
    }
}
