using AgriIot.Api;
using AgriIot.Model.Redis;
using AgriIot.Pages;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceControlPage : ContentPage
	{
	}
}
