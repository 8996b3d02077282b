using AgriIot.Model.Cultivation;
using AgriIot.Serve;
using AgriIot.ViewModel.Alert;
using AgriIot.ViewModel.Cultivation;
using AgriIot.ViewModel.Setting;
using AgriIot.ViewModel.User;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolPage : ContentPage, IDataUpdatable
    {
    }
}
