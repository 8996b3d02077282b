using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Messaging;
using AgriIot.Pages.Home.ShuifeiJi.Device;
using AgriIot.Pages.Home.ShuifeiJi.Page.Scene;
using AgriIot.Pages.Home.ShuifeiJi.Page.WaterFertilizer;
using static AgriIot.Values.Api;
using System.Linq.Expressions;
using AgriIot.Pages.Home.ShuifeiJi.Page.YuSheng;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDetailPage : ContentPage
    {
    }
}
