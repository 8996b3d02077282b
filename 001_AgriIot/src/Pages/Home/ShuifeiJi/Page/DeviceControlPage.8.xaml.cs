/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and binds it to a new
 * DeviceTaskViewModel.
 */
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    /// <summary>
    /// 设备控制页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        public DeviceControlPage()
        {
            this.InitializeComponent();
            // Each page instance gets its own view model built with DevType.DevCtrl, and the
            // page's XAML bindings resolve against it.
            BindingContext = new DeviceTaskViewModel(DevType.DevCtrl);
        }
    }
}
