 using AgriIot.Pages.Home.ShuifeiJi.Dao;
using AgriIot.Serve;
using Plugin.SimpleAudioPlayer;
using Newtonsoft.Json;
using Xamarin.Forms;
using AgriIot.Ctrl.Pel;
using Xamarin.Essentials;


namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
    public partial class DRANORODataStatisticPage : ContentPage, IDataUpdatable
    {


    }
}
