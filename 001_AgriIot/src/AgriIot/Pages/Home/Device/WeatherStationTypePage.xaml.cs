/*
 * Loads the devices of one type from the API the first time the page appears, turns each into a
 * DeviceBaseModel row for the list view, and opens a device-specific page when a row is tapped.
 * OnAppearing starts the load once, guarded by m_dataLoad. A row tap goes through
 * JumpPageByDeviceType, which picks the target page by TypeId and, for some types, by Protocol or
 * ComCode prefix. m_disposed is shared by the toolbar back button and the hardware back button, so
 * only the first back action navigates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Home;
using AgriIot.Pages.Home.Device;
using AgriIot.Pages.Home.ShuifeiJi;
using AgriIot.Serve;
using IOTPlatform.Pages.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherStationTypePage : ContentPage
    {
        /// <summary>
        /// Set to true by the first back action, whether it comes from the toolbar button or the
        /// hardware button; any later back action does nothing.
        /// </summary>
        private bool m_disposed = false;
        private readonly int m_typeId;
        /// <summary>
        /// Becomes 1 once the first load attempt finishes, even a failed one, because
        /// RequestDeviceTypeData catches its own exceptions. Returning from a detail page therefore
        /// doesn't refetch the list.
        /// </summary>
        private volatile int m_dataLoad = 0;

        public WeatherStationTypePage(string name, int typeId)
        {
            InitializeComponent();
            this.lblTitle.Text = name;
            this.m_typeId = typeId;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (0 == m_dataLoad)
            {
                await RequestDeviceTypeData(this.m_typeId);
                m_dataLoad = 1;
            }
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var response = await ApiClient.GetInstance().GetDeviceTypesAsync(typeId);
                // The busy indicator is hidden as soon as the call returns, whether or not Result
                // holds any devices.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (response.Result != null)
                {
                    var list = new List<DeviceBaseModel>();
                    foreach (var item in response.Result)
                    {
                        // If LastTime doesn't parse, the row shows the fixed placeholder date
                        // instead of failing.
                        bool bdate = DateTime.TryParse(item.LastTime, out var dateTime);
                        // A Power of 0 is stored as 2, and a null Image becomes an empty string;
                        // all other fields are copied as they are.
                        list.Add(new DeviceBaseModel()
                        {
                            Id = item.Id,
                            ComCode = item.ComCode,
                            Name = item.Name,
                            DeviceType = item.DeviceType,
                            LastDate = bdate ? dateTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            Status = item.Status,
                            TypeId = item.TypeId,
                            Power = item.Power == 0 ? 2 : item.Power,
                            Signal = item.Signal,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image,
                            Model = item.Model,
                            LinkUrl = item.LinkUrl,
                            Protocol = item.Protocol
                        });
                    }
                    lvwPoints.ItemsSource = list;
                    // The list is sized to 90 units per row, e.g. 5 devices give a HeightRequest
                    // of 450.
                    lvwPoints.HeightRequest = list.Count * 90;

                }
            }
            catch
            {
                // Any exception in the request or the mapping ends here and shows only a short
                // network alert; the list keeps its earlier contents.
                var msgService = DependencyService.Get<IMessage>();
                msgService.ShortAlert("您的网络信号弱或网络异常");
            }


        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag make repeated taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }

        }
        protected override bool OnBackButtonPressed()
        {
            // The first hardware back press marks the page and lets the base class handle it. Any
            // later press returns true, which consumes it with no navigation.
            bool bRet = false;
            lock (this)
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                }
                else
                {
                    bRet = true;
                }
            }
            if (bRet) return bRet;
            return base.OnBackButtonPressed();
        }


        private async void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection or one of another type skips navigation, but the selection is still
            // cleared.
            var device = e.SelectedItem as DeviceBaseModel;
            if (device != null)
            {
                await JumpPageByDeviceType(device);
            }

            // Clearing the selection lets the same row be tapped again. It also raises
            // ItemSelected with null, which the check above ignores.
            lvwPoints.SelectedItem = null;
        }

        public async Task JumpPageByDeviceType(DeviceBaseModel device)
        {
            bool online = false;
            // A Status of 0 counts as online. The flag is passed only to the pages that take it.
            if (device.Status == 0) online = true;
            switch (device.TypeId)
            {
                case 2://气象站
                    await Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                    return;
                case 41:
                    await Navigation.PushAsync(new TestControlPage(device.Id));
                    return;
                case 40:
                    await Navigation.PushAsync(new PublicToiletPage(device));
                    return;
                case 50:
                    await Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                    return;
                case 48://杀虫灯，
                    // The protocol match is exact and case-sensitive; any other protocol opens the
                    // generic info page.
                    if (device.Protocol == "Modbus")
                    {
                        await Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id, device.TypeId, online));
                    }
                    else
                    {
                        await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));

                    }
                    return;
                case 49://菜情监测仪,
                    // CQCB gets the online flag and CQCB1 does not; any other protocol falls back
                    // to DeviceInfoPage.
                    switch (device.Protocol)
                    {
                        case "CQCB":
                            await Navigation.PushAsync(new PlantConditionPage(device.Name, device.ComCode, device.Id, online));
                            break;
                        case "CQCB1":
                            await Navigation.PushAsync(new PlantConditionPage1(device.Name, device.ComCode, device.Id));
                            break;
                        default:
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                            break;
                    }
                    return;
                case 28://计量泵
                    // For type 28, a ComCode starting with "05" takes precedence over Protocol.
                    if (device.ComCode.StartsWith("05"))
                    {
                        await Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id, online));
                        return;
                    }
                    switch (device.Protocol)
                    {
                        case "OneNET_HB":
                            await Navigation.PushAsync(new DantongdaoShuifeijiPage(device.Name, device.Id, device.LinkUrl));
                            break;
                        case "MQTT_CDZP":
                            await Navigation.PushAsync(new MQTTDevicePage(device.Name, device.Id, online));
                            break;
                        default:
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                            break;
                    }
                    break;
                case 57://储水给水

                    bool bRet = false;
                    // Type 57 fetches the full device record and opens ChuShuiGuanPage with the
                    // name, id and link returned by the server, not the row's values. The break
                    // after that push leaves the switch.
                    var res = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                    if (res != null)
                    {
                        if (res.Status == ReturnStatus.OK)
                        {
                            var info = res.Result;
                            if (info != null)
                            {
                                await Navigation.PushAsync(new ChuShuiGuanPage(info.Name, info.Id, info.LinkUrl));
                                break;
                            }
                        }
                    }
                    // This is reached only when the info call returned null, a status other than
                    // OK, or no Result, so the device falls back to the generic info page.
                    if (!bRet)
                    {
                        await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    }
                    break;
                default:
                    // Any TypeId not listed above opens the generic DeviceInfoPage.
                    await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
            }

        }
    }
}
