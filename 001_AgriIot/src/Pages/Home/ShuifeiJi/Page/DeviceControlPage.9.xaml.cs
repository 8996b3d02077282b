using AgriIot.ModelsTemp;
using AgriIot.Pages.Horticulture.Chart;
using AgriIot.Pages.Home.ShuifeiJi.Model;
using AgriIot.Pages.Home.ShuifeiJi.Model.MQTT;
using Microsoft.AspNetCore.SignalR.Client;
using System.Threading.Channels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Model;
namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    public partial class DeviceControlPage : ContentPage
    {
 
    }
}
