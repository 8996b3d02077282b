using AgriIot.Models.Location;
using AgriIot.Models.Patrol;
using AgriIot.Serve;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolPage : ContentPage, IDataUpdatable
    {
	}
}
