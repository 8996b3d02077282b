/*
 * Constructs a content page whose interface is defined entirely in compiled XAML, with no behavior
 * in code.
 */
using AgriIot.ViewModels;
using AgriIot.ViewModels.Home.ShuiFeiJi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    /// <summary>
    /// 水肥机设备控制
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// 构造
        /// </summary>
        public DeviceControlPage()
        {
            // Must run first so the controls declared in markup exist before any use.
            InitializeComponent();
        }
    }
}
