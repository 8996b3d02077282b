/*
 * Code-behind for a Xamarin.Forms page with compiled XAML and no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage {
        public DeviceControlPage() {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
