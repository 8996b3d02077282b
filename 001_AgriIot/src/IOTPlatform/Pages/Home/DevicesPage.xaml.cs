/*
 * Shows a list of devices for one type and group path and opens a matching detail page when one is
 * tapped. On the first OnAppearing, DealwithData asks ApiClient for the devices and refills
 * m_devicesList. It then puts an online/total count in the title and rebinds lvwDevices to that
 * collection. JumpPageByDeviceType picks the detail page from TypeId. For some types it first
 * fetches the device record and chooses by Protocol or Model, and falls back to DeviceInfoPage.
 * The two back paths share m_disposed, so only the first back action leaves the page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
using AgriIot.Pages.Home.Device;
using AgriIot.Pages.Home.ShuifeiJi;
using AgriIot.Serve;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesPage : ContentPage
    {
        /// <summary>
        /// Rows of the current list: DealwithData clears and refills it, lvwDevices binds to it,
        /// and Search_Clicked copies it.
        /// </summary>
        private ObservableCollection<DeviceBaseModel> m_devicesList = new ObservableCollection<DeviceBaseModel>();
		/// <summary>
		/// Set by whichever back path runs first; once true, later back actions are swallowed
		/// instead of popping again.
		/// </summary>
		private bool m_disposed;
        private readonly int m_typeId;
        private string m_groupPath = string.Empty;
        /// <summary>
        /// Load flag: 0 until the first DealwithData call finishes, then 1, so coming back from a
        /// pushed detail page does not fetch the list again.
        /// </summary>
        private int m_dataLoad;

        public DevicesPage(int TypeId, string path)
        {
            InitializeComponent();
            m_typeId = TypeId;
            m_groupPath = path;
            // Starts at 0 so the first OnAppearing triggers the load.
            Interlocked.Exchange(ref m_dataLoad, 0);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // CompareExchange with value and comparand both 0 only reads the flag, leaving it
            // unchanged.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                // Passing a null keyword loads the list without a search term.
                await DealwithData(m_typeId, m_groupPath, null);
                // Set only after the await returns, and DealwithData catches its own exceptions,
                // so the flag becomes 1 even when the request failed.
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            // Snapshot copy, so a later Clear in DealwithData does not empty the list the search
            // page holds.
            List<DeviceBaseModel> devicesList = new List<DeviceBaseModel>(m_devicesList);
            Navigation.PushAsync(new DeviceSearchPage(devicesList));
        }

        private void LvwLineDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var device = e.SelectedItem as DeviceBaseModel;
            if (device != null)
            {
                JumpPageByDeviceType(device);
                // Resetting the selection lets the same row be tapped again, since ItemSelected
                // only fires when the selection changes.
                lvwDevicesType.SelectedItem = null;
            }
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var device = e.SelectedItem as DeviceBaseModel;
            if (device != null)
            {
                JumpPageByDeviceType(device);
            }
            // Clearing the selection raises ItemSelected again with null, which the null check
            // above ignores.
            lvwDevices.SelectedItem = null;
        }

        public async Task DealwithData(int TypeId, string groupPath,string keyword)
        {
            // Cleared before the request, so a failed call or a non-zero status leaves the list
            // empty when it is rebound below.
            m_devicesList.Clear();
            try
            {
                var devices = await ApiClient.GetInstance().GetDevicesExAsync(TypeId, groupPath, keyword);
                // Status 0 means success; any other status shows the server's Msg as a short
                // alert.
                if (devices.Status == 0)
                {
                    if (devices.Result != null)
                    {
                        int onlineCount = 0;
                        var array = devices.Result;
                        foreach (var item in array)
                        {
                            // Any LastTime that DateTime.TryParse accepts is rewritten as
                            // yyyy-MM-dd HH:mm:ss; anything else, including null, gets the fixed
                            // fallback string.
                            DateTime dateTime;
                            m_devicesList.Add(new DeviceBaseModel
                            {
                                Id = item.Id,
                                ComCode = item.ComCode,
                                Name = item.Name,
                                DeviceType = item.DeviceType,
                                LastDate = DateTime.TryParse(item.LastTime, out dateTime) ? dateTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                Status = item.Status,
                                TypeId = item.TypeId,
                                DevImage = item.Image,
                                Power = item.Power,
                                Signal = item.Signal,
                            });
                            // Status 0 counts as online, the same rule JumpPageByDeviceType uses
                            // for its online flag.
                            if (item.Status == 0)
                                ++onlineCount;
                        }
                        // With 3 of 5 devices at Status 0 the title reads 设备(3/5); the title is
                        // only updated when Result is not null.
                        lblTitle.Text = string.Format("设备({0}/{1})", onlineCount, array.Length);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(devices.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Setting ItemsSource to null first makes the ListView rebind to the same collection.
            // The height is 80 per row, so 12 devices give 960.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                lvwDevices.ItemsSource = null;
                lvwDevices.ItemsSource = m_devicesList;
                lvwDevices.HeightRequest = m_devicesList.Count * 80;
            });           
            // Runs after success, a server error or an exception alike, so the spinner always goes
            // away once loading ends.
            indicator.IsVisible = false;
        }

		private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag together make repeated taps call PopAsync only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

		protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
					m_disposed = true;
					// The first hardware back press is handled by the base page, which navigates
					// back.
					return base.OnBackButtonPressed();
				}
            }

			// Returning true marks the press as handled, so presses after the first do nothing.
			return true;
        }

		/// <summary>
		/// Routes a tapped device by TypeId. online is true only for Status 0, and several detail
		/// pages take it as a parameter.
		/// </summary>
		public async void JumpPageByDeviceType(DeviceBaseModel device)
        {
            bool online = false;
            if (device.Status == 0)
            {
                online = true;
            }        
            switch (device.TypeId)
            {
                case 0:
                    await Navigation.PushAsync(new Device.LinkDevicePage(device.Id, device.Name));
                    break;
				case 2:
                    await Navigation.PushAsync(new Device.WeatherPointPage(device.Id, device.Name));
					break;
                case 18:
                    await Navigation.PushAsync(new Device.DianDongTyperPage(device.Id, device.Name,device.TypeId,online));
					break;
				case 21:
                    await Navigation.PushAsync(new Device.ShuangKongDDInfoPage(device.Id, device.Name,online));
					break;

				case 33:
                    await Navigation.PushAsync(new AgriIot.Pages.Device.SixWarmHumidPointPage(device.Id, device.Name));
					break;
				//洁厕宝
				case 40:
                    await Navigation.PushAsync(new PublicToiletPage(device));
					break;
                case 41:
                    await Navigation.PushAsync(new Device.TestControlPage(device.Id));
                    break;
                //截虫灯
                case 48:
                    // Type 48 fetches the full device record; only the Modbus protocol opens
                    // KillLampPointPage. bRet records whether a specific page was pushed, and if
                    // not, the generic DeviceInfoPage is used.
                    bool bRet = false;
                    EntityResult<IotDevice> iotDeviceInfo = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                    if (iotDeviceInfo != null && iotDeviceInfo.Status == 0)
                    {
                        var iotDevice = iotDeviceInfo.Result;
                        if (iotDevice != null && iotDevice.Protocol == "Modbus")
                        {
                            bRet = true;
                            await Navigation.PushAsync(new Device.KillLampPointPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    if (!bRet)
                    await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
					break;
                //太阳能监测仪
                case 49:
                    // bRet is declared under case 48, but all switch sections share one scope, so
                    // each later case resets it to false before use.
                    bRet = false;
                    EntityResult<IotDevice> SunlightRes = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                    if (SunlightRes != null && SunlightRes.Status == 0)
                    {
                        var iotDevice = SunlightRes.Result;
                        if (iotDevice != null )
                        {
                            switch (iotDevice.Protocol)
                            {
                                case "CQCB":
                                    bRet = true;
                                    // These pages are built from the fetched record's Name,
                                    // ComCode and Id, not from the list row.
                                    await Navigation.PushAsync(new Device.PlantConditionPage(iotDevice.Name, iotDevice.ComCode, iotDevice.Id, online));
                                    break;
                                case "CQCB1":
                                    bRet = true;
                                    await Navigation.PushAsync(new Device.PlantConditionPage1(iotDevice.Name, iotDevice.ComCode, iotDevice.Id));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // A failed request, a null Result or an unknown protocol all end in the
                    // generic DeviceInfoPage.
                    if (!bRet)
                        await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
                //泵房控制器
                case 50:
                    await Navigation.PushAsync(new Device.BengFangKZPage(device.Name, device.Id));
                    break;
                case 28://水肥机设备，区分老设备和新接入的水肥机设备
                    // A ComCode starting with "05" opens ShuifeiJiControlPage directly without
                    // fetching device info, and return ends the method there.
                    if (device.ComCode.StartsWith("05"))
                    {
                        await Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id, online));
                        return;
                    }

                    bRet = false;
                    EntityResult<IotDevice> waterFertilizer = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                    if (waterFertilizer != null && waterFertilizer.Status == 0)
                    {
                        var iotDevice = waterFertilizer.Result;

                        if (iotDevice != null )
                        {
                            switch (iotDevice.Protocol)
                            {
                                case "OneNET_HB":
                                    bRet = true;
                                    // Only OneNET_HB and MQTT_CDZP have their own pages; any other
                                    // protocol falls through to the generic page below.
                                    await Navigation.PushAsync(new Device.DantongdaoShuifeijiPage(iotDevice.Name, iotDevice.Id, iotDevice .LinkUrl));
                                    break;
                                case "MQTT_CDZP":
                                    bRet = true;
                                    await Navigation.PushAsync(new Device.MQTTDevicePage(iotDevice.Name, iotDevice.Id, online));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    if (!bRet)
						await Navigation.PushAsync(new DeviceInfoPage(device.Name,device.Id,device.TypeId,online));
					break;
                //区分设备型号
                case 19:

                    bRet = false;
                    EntityResult<IotDevice> iotDeviceInfo19 = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                    if (iotDeviceInfo19 != null && iotDeviceInfo19.Status == 0)
                    {
                        var iotDev = iotDeviceInfo19.Result;
                        if (iotDev != null)
                        {
                            // Type 19 is routed by the record's Model string, not its Protocol;
                            // each of the four known models passes LinkUrl to its page.
                            switch (iotDev.Model)
                            {
                                case "19HB-PLC-Type1":
                                    bRet = true;
                                    await Navigation.PushAsync(new SXWenShiDaPeng1Page(iotDev.Name, iotDev.Id, iotDev.LinkUrl));
                                    break;
                                case "19HB-PLC-Type2":
                                    bRet = true;
                                    await Navigation.PushAsync(new SXWenShiDaPeng2Page(iotDev.Name, iotDev.Id, iotDev.LinkUrl));
                                    break;
                                case "19HB-PLC-Type3":
                                    bRet = true;
                                    await Navigation.PushAsync(new ChuShuiGuanPage(iotDev.Name, iotDev.Id, iotDev.LinkUrl));
                                    break;
                                case "19HB-PLC-Type4":
                                    bRet = true;
                                    await Navigation.PushAsync(new HBTelnelorGongshuiPage(iotDev.Name, iotDev.Id, iotDev.LinkUrl));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if (!bRet)
                        await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
                case 57:
                    bRet = false;
                    EntityResult<IotDevice> iotDeviceInfo57 = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                    if (iotDeviceInfo57 != null && iotDeviceInfo57.Status == 0)
                    {
                        var iotDe = iotDeviceInfo57.Result;
                        // Any successful lookup with a non-null record opens ChuShuiGuanPage,
                        // whatever its protocol or model.
                        if(iotDe != null)
                        {
                            bRet = true;
                            await Navigation.PushAsync(new ChuShuiGuanPage(iotDe.Name, iotDe.Id, iotDe.LinkUrl));
                        }

                    }
                    if (!bRet)
                        await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
                default:
                    // Types without their own case open DeviceInfoPage without fetching device
                    // info first.
                    await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    break;
            }
        }
    }
}
