/*
 * Creates the alarm record detail page and builds its XAML-compiled layout when it is constructed.
 */
using AgriIot.Common;
using AgriIot.Common.Alarm;
using IotModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmRecordDetailPage : ContentPage
    {
        public AlarmRecordDetailPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
