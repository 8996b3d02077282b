/*
 * Lists the devices of the user's device groups, lets the user browse groups, and opens a detail
 * or control page for a tapped device. OnAppearing runs InitalizeAsync once, which fetches the
 * group tree, selects the first group and loads its devices through DealwithData into
 * m_devicesList, which backs lvwDevices. The group overlay lets the user move through DevGroup
 * parents and children. SwitchGroup only changes m_current, while GroupName_Tapped also reloads
 * devices. JumpPageByDeviceType picks the target page from the device's TypeId, and for some types
 * from a second device-info request. m_current is shared by the label updates, the group overlay
 * and the scan-add request, so whichever group was last browsed or selected is the one they use.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.DataLogic;
using ZXing.Net.Mobile.Forms;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Net.Http;
using Plugin.SimpleAudioPlayer;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZXing;
using AgriIot.Pages.Home.Device;
using AgriIot.Serve;
using AgriIot.Api.Models;
using AgriIot.Api;
using AgriIot.Pages.Home.ShuifeiJi;
using IOTPlatform.Pages.Device;
using AgriIot.Pages.Device;
using System.Threading;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DveShuiFeiJiPage : ContentPage
    {
        /// <summary>
        /// Flat list shown by the group overlay: a copy of the first top-level group followed by
        /// that group's direct children, each wrapped as a DevGroup.
        /// </summary>
        List<DevGroup> m_root = new List<DevGroup>();
        /// <summary>
        /// Group the overlay is positioned on, or whose devices were last loaded. It is null until
        /// a group is set. Browsing with SwitchGroup moves it without reloading devices.
        /// </summary>
        DevGroup m_current = null;
        /// <summary>
        /// Text a scan-add reads. RequestScanDevice does nothing while it is empty.
        /// </summary>
        string m_scanResult = string.Empty;
        /// <summary>
        /// Rows of the device list, rebuilt on each DealwithData call. Cleared first, so a failed
        /// load leaves it empty.
        /// </summary>
        ObservableCollection<DeviceBaseModel> m_devicesList = new ObservableCollection<DeviceBaseModel>();

        /// <summary>
        /// Set once the page has started leaving, so the back button and the hardware back key pop
        /// or pass on the back action only once. Guarded by lock(this).
        /// </summary>
        bool m_disposed = false;
        readonly int m_typeId;
        readonly bool m_isType;

        int m_parentId = 0;
        /// <summary>
        /// 0 until the first InitalizeAsync has finished, then 1. Read and written with
        /// Thread.VolatileRead and VolatileWrite.
        /// </summary>
        int m_dataLoad = 0;

        public DveShuiFeiJiPage(int TypeId, bool IsTypeDevice)
        {
            this.InitializeComponent();

            // Translucent black backdrop at 0.7 alpha behind the group and type overlays.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            m_typeId = TypeId;
            m_isType = IsTypeDevice;

            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        public async Task InitalizeAsync()
        {
            try
            {
                // Cleared so a repeated call does not stack groups onto an earlier load.
                m_root.Clear();

                ArrayResult<DeviceGroup> group = await ApiClient.GetInstance().GetUserDeviceGroupAsync();
                if (group.Status == 0)
                {
                    if (group.Result != null)
                    {
                        DeviceGroup[] root = group.Result;

                        // The new DeviceGroup copies only the scalar fields of root[0], so its own
                        // children are not attached. Its children are added after it as separate
                        // top-level entries. Entries after root[0] are ignored.
                        if (root.Length != 0)
                        {
                            m_root.Add(new DevGroup(new DeviceGroup
                            {
                                Id = root[0].Id,
                                Name = root[0].Name,
                                Area = root[0].Area,
                                OrderNo = root[0].OrderNo,
                                ParentId = root[0].ParentId,
                                GroupPath = root[0].GroupPath,
                                CreateTime = root[0].CreateTime
                            }));

                            foreach (DeviceGroup group1 in root[0].Children)
                            {
                                DevGroup room = new DevGroup(group1);
                                m_root.Add(room);
                            }
                        }
                    }

                    // An empty root array leaves m_root empty, so no group is selected and no
                    // devices are loaded.
                    if (m_root.Count > 0)
                    {
                        SetCurrentGroup(m_root[0]);
                        await DealwithData(m_current.Path);
                    }
                }
                else
                {
                    // A non-zero status or an exception replaces the list with one default
                    // DevGroup and skips the device load.
                    m_root = new List<DevGroup> { new DevGroup() };
                }
            }
            catch
            {
                m_root = new List<DevGroup> { new DevGroup() };

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Reached on every path, so the busy indicator is hidden whether the load worked or
            // failed.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is written only after the await finishes, so returning to this page later
            // does not refetch. An appearance before the first load has completed would start
            // another load.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitalizeAsync();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        void Search_Clicked(object sender, EventArgs e)
        {
            // Passes a snapshot, so the search page keeps its list even when a later DealwithData
            // clears m_devicesList. The device objects themselves are shared.
            List<DeviceBaseModel> tmpdev = new List<DeviceBaseModel>(m_devicesList);

            Navigation.PushAsync(new DeviceSearchPage(tmpdev));
        }

        void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(true);

            // Always shows the flat m_root list, whatever group the overlay was last browsing.
            GroupListView.ItemsSource = m_root;
        }

        void LvwLineDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceBaseModel item = e.SelectedItem as DeviceBaseModel;
            if (item != null)
            {
                JumpPageByDeviceType(item);

                // Resets the selection only when a real item was chosen, so the same row can be
                // tapped again.
                lvwDevicesType.SelectedItem = null;
            }
        }

        void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceBaseModel item = e.SelectedItem as DeviceBaseModel;
            if (item != null)
            {
                JumpPageByDeviceType(item);
            }

            // Resetting SelectedItem raises ItemSelected again with null, which the null check
            // above ignores, and lets the same row be chosen twice in a row.
            lvwDevices.SelectedItem = null;
        }

        /// <summary>
        /// Chooses the page to push from device.TypeId. Types 48, 49, 28, 19 and 57 first fetch the
        /// full IotDevice and pick a page by its Protocol or Model. Any failed request, non-zero
        /// status, null result or unmatched value falls back to DeviceInfoPage. Unlisted types go
        /// straight to DeviceInfoPage.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceBaseModel device)
        {
            // Status 0 is treated as online here and in DealwithData's online count.
            bool online = false;
            if (device.Status == 0)
            {
                online = true;
            }

            switch (device.TypeId)
            {
                case 0:
                    {
                        await Navigation.PushAsync(new LinkDevicePage(device.Id, device.Name));
                    }
                    break;
                case 2: //气象站
                    {
                        await Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                    }
                    break;
                case 18:        //电动截止阀
                    {
                        await Navigation.PushAsync(new DianDongTyperPage(device.Id, device.Name, device.TypeId, online));
                    }
                    break;
                case 21:
                    {
                        await Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, online));
                    }
                    break;
                case 33:
                    {
                        await Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    }
                    break;
                case 40:
                    {
                        await Navigation.PushAsync(new PublicToiletPage(device));
                    }
                    break;

                case 41:  //测试终端
                    {
                        await Navigation.PushAsync(new TestControlPage(device.Id));
                    }
                    break;
                case 48:
                    {
                        // Only the "Modbus" protocol gets the special page. Any other protocol, or
                        // a failed lookup, leaves bRet false so the generic page is used.
                        bool bRet = false;
                        EntityResult<IotDevice> ret = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (ret != null && ret.Status == 0)
                        {
                            IotDevice data = ret.Result;
                            if (data != null && data.Protocol == "Modbus")
                            {
                                bRet = true;
                                await Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id, device.TypeId, online));
                            }
                        }

                        if (!bRet)
                        {
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                        }
                    }
                    break;
                case 49:    //植保物联设备
                    {
                        bool bRet = false;
                        EntityResult<IotDevice> ret = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (ret != null && ret.Status == 0)
                        {
                            IotDevice data = ret.Result;
                            if (data != null)
                            {
                                switch (data.Protocol)
                                {
                                    case "CQCB":    //植保物联设备
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new PlantConditionPage(data.Name, data.ComCode, data.Id, online));
                                        }
                                        break;
                                    case "CQCB1":   //植保物联Pro设备
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new PlantConditionPage1(data.Name, data.ComCode, data.Id));
                                        }
                                        break;
                                }
                            }
                        }

                        if (!bRet)
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    }
                    break;
                case 50:    //显控系统 MQTT
                    {
                        await Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                    }
                    break;
                case 28:
                    {
                        // A ComCode beginning with "05" skips the info request entirely and
                        // returns right after pushing.
                        if (device.ComCode.StartsWith("05"))
                        {
                            await Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id, online));
                            return;
                        }
                        bool bRet = false;
                        EntityResult<IotDevice> ret = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (ret != null && ret.Status == 0)
                        {
                            IotDevice data = ret.Result;
                            if (data != null)
                            {
                                switch (data.Protocol)
                                {
                                    case "OneNET_HB":   //水肥一体机
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new DantongdaoShuifeijiPage(data.Name, data.Id, data.LinkUrl));
                                        }
                                        break;
                                    case "MQTT_CDZP":    //水肥一体机
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new MQTTDevicePage(data.Name, data.Id, online));
                                        }
                                        break;
                                }
                            }
                        }

                        if (!bRet)
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    }
                    break;
                case 19:
                    {
                        bool bRet = false;
                        EntityResult<IotDevice> ret = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (ret != null && ret.Status == 0)
                        {
                            IotDevice data = ret.Result;
                            if (data != null)
                            {
                                // This branch switches on Model, not Protocol as the other types
                                // do.
                                switch (data.Model)
                                {
                                    case "19HB-PLC-Type1":   //PLC控制塔通用PLC类型
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new SXWenShiDaPeng1Page(data.Name, data.Id, data.LinkUrl));
                                        }
                                        break;
                                    case "19HB-PLC-Type2":   //PLC控制塔通用PLC类型
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new SXWenShiDaPeng2Page(data.Name, data.Id, data.LinkUrl));
                                        }
                                        break;
                                    case "19HB-PLC-Type3":   //PLC控制塔通用PLC类型
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new ChuShuiGuanPage(data.Name, data.Id, data.LinkUrl));
                                        }
                                        break;
                                    case "19HB-PLC-Type4":   //PLC控制塔通用PLC类型
                                        {
                                            bRet = true;
                                            await Navigation.PushAsync(new HBTelnelorGongshuiPage(data.Name, data.Id, data.LinkUrl));
                                        }
                                        break;
                                }
                            }
                        }

                        if (!bRet)
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    }
                    break;
                case 57:
                    {
                        bool bRet = false;
                        EntityResult<IotDevice> ret = await ApiClient.GetInstance().GetDeviceInfoAsync(device.Id);
                        if (ret != null && ret.Status == 0)
                        {
                            IotDevice data = ret.Result;
                            if (data != null)
                            {
                                // Any non-null device info is enough here. No protocol or model is
                                // checked.
                                bRet = true;
                                await Navigation.PushAsync(new ChuShuiGuanPage(data.Name, data.Id, data.LinkUrl));
                            }
                        }

                        if (!bRet)
                            await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online));
                    }
                    break;
                default:
                    {
                        await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, online)); ;
                    }
                    break;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(false);
        }

        /// <summary>
        /// Shows or hides the backdrop and both group views together, so the overlay never appears
        /// half-open.
        /// </summary>
        private void ShowGroupList(bool bShow)
        {
            bgStack.IsVisible = bShow;

            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }

        void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // At the root, or with no group set, the back button does nothing. Otherwise the
            // overlay moves up one level without loading devices.
            if (m_current != null && !m_current.IsRoot)
            {
                SwitchGroup(m_current.Parent);
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        private void ParentGroup_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(false);
        }

        /// <summary>
        /// Selecting a group by its name commits to it. It becomes m_current, the overlay closes,
        /// and its devices are fetched by Path.
        /// </summary>
        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            StackLayout sltName = sender as StackLayout;
            if (sltName != null)
            {
                DevGroup group = sltName.BindingContext as DevGroup;
                if (group != null)
                {
                    SetCurrentGroup(group);

                    ShowGroupList(false);

                        await DealwithData(group.Path);
                }
            }
        }

        /// <summary>
        /// Tapping the arrow beside a group only drills into its children. Devices stay as they
        /// were, although m_current now points at the browsed group.
        /// </summary>
        void GroupNext_Tapped(object sender, EventArgs e)
        {
            StackLayout sltNext = sender as StackLayout;
            if (sltNext != null)
            {
                DevGroup group = sltNext.BindingContext as DevGroup;
                if (group != null)
                {
                    SwitchGroup(group);
                }
            }
        }

        /// <summary>
        /// Callers must pass a non-null group, because IsRoot is read without a check. Hides the
        /// back button at the root.
        /// </summary>
        void SwitchGroup(DevGroup group)
        {
            m_current = group;

            ibtnGroupBack.IsVisible = !m_current.IsRoot;
            GroupListView.ItemsSource = m_current.Children;
        }

        /// <summary>
        /// Clears the list before fetching, so a failed or rejected request leaves the list empty.
        /// On success it updates the group label and the title with the online count. Binding
        /// happens on the main thread after the request finishes.
        /// </summary>
        public async Task DealwithData(string grouppath)
        {
            m_devicesList.Clear();

            try
            {
                ArrayResult<DRANORODeviceEx> result = await ApiClient.GetInstance().GetWaterFertilizerDevicesAsync(grouppath);
                if (result.Status == 0 && result.Result != null)
                {
                    DRANORODeviceEx[] devices = result.Result;

                    if (m_current != null)
                    {
                        lbl_GroupName.Text = m_current.Name;
                    }

                    int nOnlines = 0;

                    foreach (DRANORODeviceEx device in devices)
                    {
                        m_devicesList.Add(new DeviceBaseModel
                        {
                            Id = device.Id,
                            ComCode = device.ComCode,
                            Name = device.Name,
                            DeviceType = device.DeviceType,
                            LastDate = DateTime.TryParse(device.LastTime, out DateTime dt)? dt.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            Status = device.Status,
                            TypeId = device.TypeId,
                            DevImage = device.Image
                        });

                        if (device.Status == 0)
                            nOnlines++;
                    }

                    // With 3 of 5 devices at status 0, the title count reads 3/5.
                    lblTitle.Text = string.Format("设备({0}/{1})", nOnlines, devices.Length);
                }
                else
                {
                    // A non-zero status, or a null result, shows the server message. The cleared
                    // list is then bound, so the list goes empty.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Setting ItemsSource to null first forces the ListView to rebind to the same
                // collection instance.
                lvwDevices.ItemsSource = null;
                lvwDevices.ItemsSource = m_devicesList;
                // Each row is sized at 80 units, so 5 devices request a height of 400.
                lvwDevices.HeightRequest = m_devicesList.Count * 80;
            });
        }

        /// <summary>
        /// A null group clears m_current and blanks the label. The back-button visibility is left
        /// as it was.
        /// </summary>
        public void SetCurrentGroup(DevGroup group)
        {
            if (group != null)
            {
                m_current = group;

                lbl_GroupName.Text = m_current.Name;

                ibtnGroupBack.IsVisible = !m_current.IsRoot;
            }
            else
            {
                m_current = null;

                lbl_GroupName.Text = "";
            }
        }

        /// <summary>
        /// Shows or hides the type overlay and the shared backdrop. Hiding the backdrop here also
        /// hides it behind the group overlay.
        /// </summary>
        private void UpdateDataTypeView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                typeGroupStack.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                typeGroupStack.IsVisible = false;
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // PopAsync is started only on the first press and is not awaited. Later presses find
            // m_disposed set and do nothing.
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
                // The first hardware back is passed to the base class to navigate. Any later one
                // returns true, which marks it handled and blocks a second pop.
                if (!m_disposed)
                {
                    m_disposed = true;
                }
                else
                    return true;
            }

            return base.OnBackButtonPressed();
        }

        async void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            global::System.Console.WriteLine(e);

            UpdateDataTypeView(false);

            // The chosen row's Id is sent to the scan-add request as the parent id.
            DeviceBaseModel item = e.SelectedItem as DeviceBaseModel;

            await RequestScanDevice(Convert.ToInt32(item.Id));
        }

        private async Task RequestScanDevice(int parentId)
        {
            try
            {
                // A null or empty scan result returns before any request is made.
                if (m_scanResult == null || m_scanResult.Length == 0)
                {
                    return;
                }
                
                // Reads three fields by position: a 3-digit type code, an 8-character device code
                // and a 2-character model. A result shorter than 13 characters, or a non-numeric
                // type code, throws and ends in the catch branch.
                int cTypeCode = Convert.ToInt32(m_scanResult.Substring(0, 3));

                string cDeviceCode = m_scanResult.Substring(3, 8);
                // Inserts a dash after every two characters. For "ABCDEFGH": i=2 gives
                // "AB-CDEFGH", i=5 gives "AB-CD-EFGH", i=8 gives "AB-CD-EF-GH". Then i=11 is not
                // below 10, so the loop stops.
                for (int i = 2; i < cDeviceCode.Length - 1; i += 3)
                {
                    cDeviceCode = cDeviceCode.Insert(i, "-");
                }

                string cModel = m_scanResult.Substring(11, 2);

                // The device is added under the group in m_current, so that group must be set or
                // this line throws.
                EntityResult<DeviceBrif> scanRet = await ApiClient.GetInstance().ScanAddDevicesAsync(cDeviceCode, cTypeCode, cModel, parentId, m_current.Name, m_current.Path);
                if (scanRet.Status == 0)
                {
                    DeviceBrif info = scanRet.Result;

                    // When the new device's id is found in the full device list, its info page
                    // opens. Otherwise only a success message is shown.
                    if (await CheckDeviceDataById(info.Id))
                    {
                        int typeId = info.TypeId;
                        bool bOnline = false;
                        if (info.Status == 0)
                            bOnline = true;

                        await Navigation.PushAsync(new DeviceInfoPage(info.Name, info.Id, info.TypeId, bOnline));
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("设备添加成功");
                    }
                }
                else
                {
                    // A rejected add shows the server message as the alert title.
                    await DisplayAlert(scanRet.Msg, "", "确定");
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常！");
            }
        }

        /// <summary>
        /// Returns true only when a device with scanId exists in the full device list. It fetches a
        /// one-record page first to learn RecordCount, then asks for that many records in one page
        /// and scans them in order.
        /// </summary>
        public async Task<bool> CheckDeviceDataById(int scanId)
        {
            try
            {
                PageResult<IotDevice> ret = await ApiClient.GetInstance().GetDevicesPageWhereAsync(1, 1, "1=1");
                if (ret.Status == 0 && ret.Result != null)
                {
                    IotDevice[] result = ret.Result;
                    // An empty first page skips the second request and falls through to return
                    // false without any message.
                    if (result.Length > 0)
                    {

                        PageResult<IotDevice> pageRet = await ApiClient.GetInstance().GetDevicesPageWhereAsync(1, ret.RecordCount, "1=1");
                        if (pageRet.Status == 0 && pageRet.Result != null)
                        {
                            IotDevice[] data = pageRet.Result;
                            foreach (IotDevice common in data)
                            {
                                if (common.Id == scanId)
                                {
                                    return true;
                                }
                            }

                            // A second request that fails or returns a null result shows no
                            // message and also ends in the final false.
                            return false;
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Reached after a non-zero first status, an empty list or an exception, so false means
            // either not found or not checked.
            return false;
        }
    }
}
