using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AgriIot.ViewModels;
using AgriIot.Pages.VacantRoom;

namespace AgriIot.Pages.Alarm
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmHistoryPage : ContentPage
    {
        public AlarmHistoryPage()
        {
            InitializeComponent();

            // The view model receives this page's Navigation, so any navigation it triggers starts
            // from this page.
            BindingContext = new AlarmViewModel(Navigation);
        }
    }
}
