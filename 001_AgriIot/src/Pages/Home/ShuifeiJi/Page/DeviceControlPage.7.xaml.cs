/*
 * Declares part of a XAML-compiled Xamarin.Forms page: its view model field and three switch-mode
 * command view model fields.
 */
using AgriIot.AssembleDataModel;
using AgriIot.AssembleDataModel.SignalRHelper;
using AgriIot.AssembleDataModel.SignalRHelper.DeviceModel;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Tools.JsonData;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Has no access modifier, so it is private to the page, like the three fields below.
        /// </summary>
        DeviceControlPageViewModel devicePageViewModel;
        /// <summary>
        /// These three fields share one type but hold separate references, and each is null until
        /// assigned.
        /// </summary>
        private SwitchModeCmdViewModel Switch1CommandViewModel;
        private SwitchModeCmdViewModel Switch2CommandViewModel;
        private SwitchModeCmdViewModel Switch3CommandViewModel;
    }
}
