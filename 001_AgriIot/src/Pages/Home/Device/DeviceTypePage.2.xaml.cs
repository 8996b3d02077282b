/*
 * Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        public DeviceTypePage()
        {
            // Builds the XAML-declared controls before the page is used.
            InitializeComponent();
        }
    }
}
