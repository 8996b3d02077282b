/*
 * Shows the devices of one group fetched from the API, puts an online count in the page title, and
 * opens a detail page chosen mainly by each device's TypeId. The constructor stores the group id
 * and raises a first-load flag. OnAppearing then runs RequestDataList once, which fills
 * m_deviceList, binds it to lvwDevices and hides the busy indicator. Tapping a row passes its
 * model to JumpPageByDeviceType; for some type ids that method first fetches full device info and
 * picks a page by Protocol or Model, falling back to DeviceInfoPage. The search button hands the
 * same list instance to DeviceSearchPage.
 */
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
using AgriIot.Pages.Home.Device;
using AgriIot.Pages.Home.ShuifeiJi;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using System.Threading.Tasks;
using AgriIot.Api.Models;
using IOTPlatform.Pages.Device;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypeGroupingPage : ContentPage
    {
        /// <summary>
        /// TypeId is the group id later sent to GetDevicesGroupStatusAsync. m_firstLoad starts true
        /// so the first appearance triggers the load.
        /// </summary>
        public DeviceTypeGroupingPage(int TypeId)
        {
            this.InitializeComponent();
            this.m_typeId = TypeId;
            this.m_firstLoad = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag stops the list from reloading each time the page reappears, for example
            // after a pushed detail page is popped. It is cleared only after the awaited load
            // finishes, so an appearance during that first load would start a second request.
            if (this.m_firstLoad)
            {
                await this.RequestDataList(this.m_typeId);
                this.m_firstLoad = false;
            }
        }

        /// <summary>
        /// Success means Status 0 with a non-null Result. Any other status leaves the list empty
        /// and the title unchanged. Thrown exceptions are caught and reported with a short alert.
        /// On every path the list is rebound and the indicator hidden, so the page never stays in
        /// its loading state.
        /// </summary>
        public async Task RequestDataList(int group)
        {
            // Clearing first means a failed or rejected request shows an empty list rather than
            // the previous contents.
            this.m_deviceList.Clear();
            try
            {
                ArrayResult<DeviceBrif> devsResult = await ApiClient.GetInstance().GetDevicesGroupStatusAsync(group);
                if (devsResult.Status == 0 && devsResult.Result != null)
                {
                    DeviceBrif[] devices = devsResult.Result;
                    int onlineNum = 0;
                    foreach (DeviceBrif item in devices)
                    {
                        DateTime tempDate;

                        // Time is parsed with DateTime.TryParse under the current culture and
                        // reformatted to a fixed pattern. A null or unparseable value gets the
                        // fixed placeholder timestamp instead. A null Image becomes an empty
                        // string.
                        this.m_deviceList.Add(new DeviceBaseModel
                        {
                            Id = item.Id,
                            ComCode = item.ComCode,
                            Name = item.Name,
                            DeviceType = item.DeviceType,
                            LastDate = DateTime.TryParse(item.Time, out tempDate) ? tempDate.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            Status = item.Status,
                            TypeId = item.TypeId,
                            DevImage = (string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image),
                            Power = item.Power,
                            Signal = item.Signal
                        });

                        // Status 0 counts as online here, the same rule JumpPageByDeviceType uses
                        // for its online flag.
                        if (item.Status == 0)
                        {
                            onlineNum++;
                        }

                        // The title is rewritten on every pass, so it ends as online/total: with 5
                        // devices of which 3 have Status 0 it reads "设备(3/5)". With no devices the
                        // loop never runs and the title keeps its earlier text.
                        lblTitle.Text = String.Format("设备({0}/{1})", onlineNum, devices.Length);
                    }
                }
            }
            catch
            {
                // The indicator is hidden here as well as after the rebinding below. Whatever
                // entries were added before the exception are still bound.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Resetting to null makes the ListView re-read the same List instance, which raises no
            // change notifications of its own.
            this.lvwDevices.ItemsSource = null;
            this.lvwDevices.ItemsSource = this.m_deviceList;
            // The height is sized to the rows at 50 units each, e.g. 4 devices give 200. This
            // assumes each row template is about that tall.
            this.lvwDevices.HeightRequest = this.m_deviceList.Count * 50;

            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            // DeviceSearchPage receives the live list, so it sees whatever the last load produced.
            // The push is not awaited.
            base.Navigation.PushAsync(new DeviceSearchPage(this.m_deviceList));
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceBaseModel item = e.SelectedItem as DeviceBaseModel;
            if (item != null)
            {
                this.JumpPageByDeviceType(item);
            }
            // Clearing the selection lets the same row be tapped again. It also re-raises
            // ItemSelected with a null item, which the null check above ignores.
            this.lvwDevices.SelectedItem = null;
        }

        /// <summary>
        /// online is true only when Status is 0. Types 0, 2, 18, 21, 33, 40, 41 and 50 map straight
        /// to a page. Types 48, 49, 19, 57, and 28 when its ComCode does not start with "05", first
        /// call GetDeviceInfoAsync. Whenever no specific page is pushed, bRet stays false and
        /// DeviceInfoPage is opened. Being async void, callers cannot await it.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceBaseModel device)
        {
            bool online = false;
            if (device.Status == 0)
            {
                online = true;
            }
            int typeid = device.TypeId;
            switch (typeid)
            {
                case 0:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.LinkDevicePage(device.Id, device.Name));
                    break;
                case 2:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.WeatherPointPage(device.Id, device.Name));
                    break;
                case 18:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.DianDongTyperPage(device.Id, device.Name, device.TypeId, online));
                    break;
                case 21:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.ShuangKongDDInfoPage(device.Id, device.Name, online));
                    break;
                case 33:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Device.SixWarmHumidPointPage(device.Id, device.Name));
                    break;

                case 40:
                    await base.Navigation.PushAsync(new IOTPlatform.Pages.Device.PublicToiletPage(device));
                    break;
                case 41:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.TestControlPage(device.Id));
                    break;
                case 48:
                    {
                        // bRet records whether a specific page was pushed. A non-zero status, a
                        // null result or any protocol other than "Modbus" leads to the generic
                        // DeviceInfoPage.
                        bool bRet = false;
                        EntityResult<AgriIot.Api.Models.IotDevice> intfsResult = await AgriIot.Api.ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (intfsResult != null && intfsResult.Status == 0)
                        {
                            AgriIot.Api.Models.IotDevice targetDeviceInfo = intfsResult.Result;
                            if (targetDeviceInfo != null)
                            {
                                if (targetDeviceInfo.Protocol == "Modbus")
                                {
                                    bRet = true;
                                    await base.Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id, device.TypeId, online));
                                }
                            }
                        }
                        if(!bRet)
                        {
                            await base.Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 49:
                    {
                        bool bRet = false;
                        EntityResult<AgriIot.Api.Models.IotDevice> intfsResult = await AgriIot.Api.ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (intfsResult != null && intfsResult.Status == 0)
                        {
                            AgriIot.Api.Models.IotDevice targetDeviceInfo = intfsResult.Result;
                            if (targetDeviceInfo != null)
                            {
                                // Only the exact protocol strings "CQCB" and "CQCB1" get dedicated
                                // pages; the comparison is case-sensitive. These pages take Name,
                                // ComCode and Id from the fetched info rather than from the list
                                // item.
                                switch (targetDeviceInfo.Protocol)
                                {
                                    case "CQCB":
                                        bRet = true;
                                        await base.Navigation.PushAsync(new PlantConditionPage(targetDeviceInfo.Name, targetDeviceInfo.ComCode, targetDeviceInfo.Id, online));
                                        break;
                                    case "CQCB1":
                                        bRet = true;
                                        // Unlike the "CQCB" page, this one is not given the online
                                        // flag.
                                        await base.Navigation.PushAsync(new PlantConditionPage1(targetDeviceInfo.Name, targetDeviceInfo.ComCode, targetDeviceInfo.Id));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await base.Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 50:
                    await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.BengFangKZPage(device.Name, device.Id));
                    break;
                case 28:

                    // ComCodes starting with "05" go directly to ShuifeiJiControlPage without any
                    // API call. Other codes are dispatched by protocol below.
                    if (device.ComCode.StartsWith("05"))
                    {
                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.ShuifeiJi.ShuifeiJiControlPage(device.Name, device.Id, online));
                    }
                    else
                    {
                        bool bRet = false;
                        EntityResult<AgriIot.Api.Models.IotDevice> intfsResult = await AgriIot.Api.ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (intfsResult != null && intfsResult.Status == 0)
                        {
                            AgriIot.Api.Models.IotDevice targetDeviceInfo = intfsResult.Result;
                            if (targetDeviceInfo != null)
                            {
                                switch (targetDeviceInfo.Protocol)
                                {
                                    case "OneNET_HB":
                                        bRet = true;
                                        // This page receives LinkUrl from the fetched info; the
                                        // MQTT page gets the online flag instead.
                                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.DantongdaoShuifeijiPage(targetDeviceInfo.Name, targetDeviceInfo.Id, targetDeviceInfo.LinkUrl));
                                        break;
                                    case "MQTT_CDZP":
                                        bRet = true;
                                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.MQTTDevicePage(targetDeviceInfo.Name, targetDeviceInfo.Id, online));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await base.Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 19:
                    {
                        bool bRet = false;
                        EntityResult<AgriIot.Api.Models.IotDevice> intfsResult = await AgriIot.Api.ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (intfsResult != null && intfsResult.Status == 0)
                        {
                            AgriIot.Api.Models.IotDevice targetDeviceInfo = intfsResult.Result;
                            if (targetDeviceInfo != null)
                            {
                                // Type 19 is dispatched on Model rather than Protocol. The four
                                // known model strings each map to their own page, and each page is
                                // given LinkUrl from the fetched device info.
                                switch (targetDeviceInfo.Model)
                                {
                                    case "19HB-PLC-Type1":
                                        bRet = true;
                                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.SXWenShiDaPeng1Page(targetDeviceInfo.Name, targetDeviceInfo.Id, targetDeviceInfo.LinkUrl));
                                        break;
                                    case "19HB-PLC-Type2":
                                        bRet = true;
                                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.SXWenShiDaPeng2Page(targetDeviceInfo.Name, targetDeviceInfo.Id, targetDeviceInfo.LinkUrl));
                                        break;
                                    case "19HB-PLC-Type3":
                                        bRet = true;
                                        // Model Type3 opens the same ChuShuiGuanPage that type 57
                                        // opens.
                                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.ChuShuiGuanPage(targetDeviceInfo.Name, targetDeviceInfo.Id, targetDeviceInfo.LinkUrl));
                                        break;
                                    case "19HB-PLC-Type4":
                                        bRet = true;
                                        await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.HBTelnelorGongshuiPage(targetDeviceInfo.Name, targetDeviceInfo.Id, targetDeviceInfo.LinkUrl));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await base.Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 57:
                    {
                        bool bRet = false;
                        EntityResult<AgriIot.Api.Models.IotDevice> intfsResult = await AgriIot.Api.ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (intfsResult != null && intfsResult.Status == 0)
                        {
                            AgriIot.Api.Models.IotDevice targetDeviceInfo = intfsResult.Result;
                            if (targetDeviceInfo != null)
                            {
                                // Any successful, non-null info opens ChuShuiGuanPage. The generic
                                // page is used only when the request fails or returns no device.
                                bRet = true;
                                await base.Navigation.PushAsync(new AgriIot.Pages.Home.Device.ChuShuiGuanPage(targetDeviceInfo.Name, targetDeviceInfo.Id, targetDeviceInfo.LinkUrl));
                            }
                        }
                        if (!bRet)
                        {
                            await base.Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                default:
                    // Every type id not listed above, including 1, opens the generic
                    // DeviceInfoPage with the list item's own fields.
                    await base.Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns before the page is gone.
            base.Navigation.PopAsync();
        }

        /// <summary>
        /// The group id fixed at construction; every load requests this group.
        /// </summary>
        private readonly int m_typeId;

        private bool m_firstLoad;

        /// <summary>
        /// Shared by the ListView binding and DeviceSearchPage. It is cleared and refilled in place
        /// rather than replaced, so all holders keep seeing the same instance.
        /// </summary>
        private List<DeviceBaseModel> m_deviceList = new List<DeviceBaseModel>();
    }
}
