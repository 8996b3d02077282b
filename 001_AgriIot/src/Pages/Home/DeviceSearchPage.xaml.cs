/*
 * Shows a search box over a device list and opens a page for the device the user picks. The list
 * comes from the constructor, or from one API query when it is still empty as the page appears;
 * that query fills m_devices. Each text change filters m_devices in memory by name or code and
 * binds the matches to lvwDevices. A selected item goes to JumpPageByDeviceType, which picks a
 * page from TypeId, and for some types from the protocol or model returned by a second API call,
 * falling back to DeviceInfoPage.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
using AgriIot.Pages.Home.Device;
using AgriIot.Pages.Home.ShuifeiJi;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSearchPage : ContentPage
    {
        /// <summary>
        /// Set the first time the back button pops this page, so later taps cannot pop further
        /// pages from the stack.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// The source every search filters; the list-taking constructor makes this the caller's own
        /// list object rather than a copy.
        /// </summary>
        private List<DeviceBaseModel> m_devices = new List<DeviceBaseModel>();

        public DeviceSearchPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A non-empty list passed here means OnAppearing never queries the server.
        /// </summary>
        public DeviceSearchPage(List<DeviceBaseModel> list)
        {
            InitializeComponent();
            m_devices = list;
        }

        /// <summary>
        /// 页面显示
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so coming back from a detail page with an empty list
            // repeats the query.
            if (m_devices.Count == 0)
            {
                // Passes a null condition to GetDevicesWhereAsync, the same call the search would
                // use for a filtered query.
                await RequestDevices(null);
            }

            //清空选择
            lvwDevices.SelectedItem = null;
            //聚焦
            entContent.Focus();
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make the pop happen at most once per page instance; PopAsync is
            // started but not awaited.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 请求所有设备
        /// </summary>
        /// <returns></returns>
        private async global::System.Threading.Tasks.Task RequestDevices(string condition)
        {
            //清空现有
            m_devices.Clear();

            // Any exception from the request or the mapping loop lands in the catch and shows a
            // network alert; devices added before the failure stay in m_devices.
            try
            {
                //查询条件
                var arrayResult = await ApiClient.GetInstance().GetDevicesWhereAsync(condition);
                // Status 0 counts as success; a zero status with a null Result falls to the else
                // branch and shows Msg.
                if (arrayResult.Status == 0 && arrayResult.Result != null)
                {
                    foreach (var item in arrayResult.Result)
                    {
                        // Time is parsed with the current culture and reformatted as yyyy-MM-dd
                        // HH:mm:ss; text that does not parse gets a fixed placeholder timestamp
                        // instead.
                        bool isTime = DateTime.TryParse(item.Time, out DateTime dtTime);

                        // A null or empty Image becomes string.Empty, so DevImage is never null.
                        m_devices.Add(new DeviceBaseModel
                        {
                            Id = item.Id,
                            ComCode = item.ComCode,
                            Name = item.Name,
                            TypeId = item.TypeId,
                            DeviceType = item.DeviceType,
                            LastDate = isTime ? dtTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            Status = item.Status,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image,
                            Power = item.Power,
                            Signal = item.Signal,
                        });
                    }
                }
                else
                {
                    // Shows the server's Msg for a nonzero status or a null Result.
                    DependencyService.Get<Serve.IMessage>().ShortAlert(arrayResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 搜索文本更改
        /// </summary>
        private void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box clears the list instead of showing everything. Whitespace-only text is
            // not empty: it trims to "", and Contains("") is true for every string, so every
            // device is shown.
            if (string.IsNullOrEmpty(entContent.Text))
            {
                lvwDevices.ItemsSource = null;
            }
            else
            {
                // ToList runs the filter once, so the list view gets a fixed snapshot rather than
                // a query that re-runs on each enumeration.
                lvwDevices.ItemsSource = Query(entContent.Text.Trim()).ToList();
            }
        }

        /// <summary>
        /// 搜索设备
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private IEnumerable<DeviceBaseModel> Query(string text)
        {
            // string.Contains is ordinal and case-sensitive, so "05" matches a ComCode of "0512"
            // but "abc" does not match a Name of "ABC".
            return m_devices.Where(f => f.Name.Contains(text) || f.ComCode.Contains(text));
        }

        /// <summary>
        /// 设备项点击
        /// </summary>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            //点击其他监测点
            if (e.SelectedItem is DeviceBaseModel device)
            {
                // Resetting SelectedItem below raises this handler again with a null item, which
                // the type check ignores.
                JumpPageByDeviceType(device);
            }

            //取消选中
            lvwDevices.SelectedItem = null;
        }

        /// <summary>
        /// Devices whose TypeId has no case, or whose lookup does not give a match, open
        /// DeviceInfoPage.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceBaseModel device)
        {
            bool online = false;
            // Only Status 0 counts as online; any other value is treated as offline.
            if (device.Status == 0) online = true;

            // Types 0, 2, 18, 21, 33, 40, 41 and 50 push a page directly. Types 48, 49, 19, 57,
            // and 28 without the "05" prefix, first call GetDeviceInfoAsync.
            switch (device.TypeId)
            {
                case 0: //连栋棚设备
                    await Navigation.PushAsync(new LinkDevicePage(device.Id, device.Name));
                    break;
                case 2: //环境检测
                    await Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                    break;
                case 18: //电机
                    await Navigation.PushAsync(new DianDongTyperPage(device.Id, device.Name, device.TypeId, online));
                    break;
                case 21://双控电机
                    await Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, online));
                    break;
                case 33: //六合一传感器
                    await Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    break;
                case 40:
                    await Navigation.PushAsync(new PublicToiletPage(device));
                    break;
                case 41://定量灌溉
                    await Navigation.PushAsync(new TestControlPage(device.Id));
                    break;
                case 48://杀虫灯
                    {
                        // bRet records whether a specialised page was pushed. A null or failed
                        // response, a null Result or an unmatched protocol leaves it false and
                        // triggers the generic fallback.
                        bool bRet = false;
                        var iedRult = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (iedRult != null && iedRult.Status == 0)
                        {
                            var iot = iedRult.Result;
                            if (iot != null)
                            {
                                switch (iot.Protocol)
                                {
                                    // Only the Modbus protocol gets the kill lamp page; its name,
                                    // id and type come from the fetched info rather than the list
                                    // item.
                                    case "Modbus":
                                        bRet = true;
                                        await Navigation.PushAsync(new KillLampPointPage(iot.Name, iot.Id, iot.TypeId, online));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 49:    //植保设备
                    {
                        bool bRet = false;
                        var iedRult = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (iedRult != null && iedRult.Status == 0)
                        {
                            var iot = iedRult.Result;
                            if (iot != null)
                            {
                                switch (iot.Protocol)
                                {
                                    // CQCB and CQCB1 open different plant condition pages; the
                                    // CQCB1 page is not given the online flag.
                                    case "CQCB":
                                        bRet = true;
                                        await Navigation.PushAsync(new PlantConditionPage(iot.Name, iot.ComCode, iot.Id, online));
                                        break;
                                    case "CQCB1":
                                        bRet = true;
                                        await Navigation.PushAsync(new PlantConditionPage1(iot.Name, iot.ComCode, iot.Id));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 50:    //烘房控制
                    await Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                    break;
                // A ComCode beginning with "05" opens the ShuifeiJi control page straight away,
                // with no info request. StartsWith with a string argument uses the current
                // culture.
                case 28://通用OneNET设备
                    //水肥机
                    if (device.ComCode.StartsWith("05"))
                        await Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id, online));
                    else
                    {
                        bool bRet = false;
                        var iedRult = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (iedRult != null && iedRult.Status == 0)
                        {
                            var iot = iedRult.Result;
                            if (iot != null)
                            {
                                switch (iot.Protocol)
                                {
                                    // OneNET_HB passes the LinkUrl from the fetched info, which
                                    // the list item does not carry.
                                    case "OneNET_HB":
                                        bRet = true;
                                        await Navigation.PushAsync(new DantongdaoShuifeijiPage(iot.Name, iot.Id, iot.LinkUrl));
                                        break;
                                    case "MQTT_CDZP":
                                        bRet = true;
                                        await Navigation.PushAsync(new MQTTDevicePage(iot.Name, iot.Id, online));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 19:
                    {
                        bool bRet = false;
                        var iedRult = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (iedRult != null && iedRult.Status == 0)
                        {
                            var iot = iedRult.Result;
                            if (iot != null)
                            {
                                // Type 19 chooses by Model instead of Protocol; each of the four
                                // models maps to its own page.
                                switch (iot.Model)
                                {
                                    case "19HB-PLC-Type1":
                                        bRet = true;
                                        await Navigation.PushAsync(new SXWenShiDaPeng1Page(iot.Name, iot.Id, iot.LinkUrl));
                                        break;

                                    case "19HB-PLC-Type2":
                                        bRet = true;
                                        await Navigation.PushAsync(new SXWenShiDaPeng2Page(iot.Name, iot.Id, iot.LinkUrl));
                                        break;
                                    case "19HB-PLC-Type3":
                                        bRet = true;
                                        // Type3 opens the same ChuShuiGuanPage that type 57 uses.
                                        await Navigation.PushAsync(new ChuShuiGuanPage(iot.Name, iot.Id, iot.LinkUrl));
                                        break;
                                    case "19HB-PLC-Type4":
                                        bRet = true;
                                        await Navigation.PushAsync(new HBTelnelorGongshuiPage(iot.Name, iot.Id, iot.LinkUrl));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 57: //智慧雨水收集系统
                    {
                        bool bRet = false;
                        var iedRult = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (iedRult != null && iedRult.Status == 0)
                        {
                            var iot = iedRult.Result;
                            if (iot != null)
                            {
                                // For type 57, any successful response with a non-null Result
                                // opens ChuShuiGuanPage, whatever its protocol or model.
                                bRet = true;
                                await Navigation.PushAsync(new ChuShuiGuanPage(iot.Name, iot.Id, iot.LinkUrl));
                            }
                        }
                        if (!bRet)
                        {
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                // Also covers type 28 devices whose info request fails or returns an unlisted
                // protocol, since those reach the fallback inside their own case.
                default:
                    //默认设备信息
                    await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
            }
        }
    }
}
