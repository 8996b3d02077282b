using GalaSoft.MvvmLight.Ioc;
using AgriIot.Helper;
using AgriIot.PageModel.Home.ShuifeiJi;
using System.Net.Sockets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
    }
}
