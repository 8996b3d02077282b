/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML; the constructor only
 * loads that markup.
 */
using AgriIot.ViewModels.Map;
using ControlLibrary.ViewModels.Map;
using DeviceCommon.Model.Devices.HdDtus;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandsInfoPage : ContentPage
    {
        public AddLandsInfoPage()
        {
            // Builds the XAML-declared controls; any named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
