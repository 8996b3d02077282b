using AgriIot.Models;
using AgriIot.IoT.Business;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AgriIot.Pages.Alarm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmHistoryPage : ContentPage
    {
    }
}
