/*
 * Lists the current user's devices of one terminal type, lets the user filter them by an
 * organization group picked in an overlay or search them, and opens a device's detail page. The
 * constructor fixes the terminal type, sets the title and starts the first load. Each load builds
 * a URL from the cached user id and calls the server. On success it fills a device list and writes
 * "(n/n)" into the title. On error it shows one device entry carrying the error text. The chosen
 * group id is shared through the cache: picking a top-level group stores it, and a search reads it
 * and then clears it. OnAppearing joins an alarm group through the hub service, and the back
 * button leaves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Common.Imp;
using AgriIot.Common.Http;
using AgriIot.Common.Cookie;
using AgriIot.Common.App;
using AgriIot.Common.Image;
using AgriIot.Common.Customizer;
using Newtonsoft.Json;
using AgriIot.Model;
using AgriIot.Bl.Cache;
using AgriIot.Common.Encrypt;
using AgriIot.Services;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DveShuiFeiJiPage : ContentPage
    {
        private DeviceType deviceType = null;
        /// <summary>
        /// Fixed in the constructor. It supplies the terminalType URL parameter and picks the alarm
        /// type. In the search and group handlers it also decides which list receives the results.
        /// </summary>
        private TerminalType currentTerminalType;

        private HubService hubService;
        /// <summary>
        /// Navigation state for the group overlay. LblAllGroup_Tapped resets both lists and puts
        /// one wrapper into datalist. IbtnGroupBack_Click reads only element 0 of each list.
        /// </summary>
        public List<DeviceGroup> parentGroup_list = new List<DeviceGroup>();
        public List<DeviceGroup> datalist = new List<DeviceGroup>();
        public DveShuiFeiJiPage(string strType)
        {
            InitializeComponent();
            // Null, empty or "0" selects DveShuiFeiJi; any other value, for example "1", selects
            // DveSanQiSanYaoJi.
            if(string.IsNullOrEmpty(strType) || strType.Equals("0"))
                currentTerminalType = TerminalType.DveShuiFeiJi;
            else
                currentTerminalType = TerminalType.DveSanQiSanYaoJi;

            // The title shows "(0/0)" until the load callback rewrites it with the real count.
            lblTitle.Text = Global.GetTerminalName(currentTerminalType) + "(0/0)";
            // AData is async void and is not awaited, so the constructor goes on while the request
            // is still running.
            AData();

            // Resolved here so that it is ready before OnAppearing joins the alarm group.
            this.hubService = AppHelper.TryResolve<HubService>();
        }
        #region 页面加载
        private async void AData()
        {
            String UserId = CacheUtil.GetCacheItem(Global.CacheKey_UserId);

            // For user id U the URL reads "/device?userId=U&terminalType=" followed by the integer
            // value of the enum.
            String CollentURL = App.TopServerUrl + "/device?userId=" + UserId + "&" + "terminalType=" + (int)currentTerminalType;
            await App.Http.RequestGetWithMsg(CollentURL,
                new DataConverter<Response<List<Device>, String>>(),
                (vb) =>
                {
                    indicator.IsRunning = false;
                    // The first load always fills lvwDevices, whatever the terminal type. It shows
                    // StackDevice and hides StackDeviceType.
                    lvwDevices.ItemsSource = vb.Content;

                    StackDevice.IsVisible = true;
                    StackDeviceType.IsVisible = false;
                    // Both numbers are the same list count, so 5 devices give "(5/5)".
                    lblTitle.Text = Global.GetTerminalName(currentTerminalType) + "(" + vb.Content.Count + "/" + vb.Content.Count + ")";
                })
                .OnError((e) =>
                {
                    indicator.IsRunning = false;
                    lvwDevices.ItemsSource = null;
                    Device device;
                    // The error object is cast to a string and shown as the name of a single entry
                    // with the unloaded-state image, so the list displays the message instead of
                    // staying empty.
                    device = new Device { Name = (String)e, DeviceState = ImageManager.UnLoadDeviceState, DeviceNumber = "20200821", MacAdress = "001C-DA10-0001" };
                    lvwDevices.ItemsSource = new Device[] { device };
                })
                .Await();
        }
        #endregion
        #region 返回监听
        async void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            // This branch runs only when the root is a MasterDetailPage whose Detail is a
            // MainPage. Otherwise the page is simply popped and the home page is reloaded.
            if(Application.Current.MainPage is MasterDetailPage && (Application.Current.MainPage as MasterDetailPage).Detail is MainPage)
            {
                // Leaves the alarm group that OnAppearing joined, using the same type mapping.
                this.hubService.LeaveAlarmGroup(Global.FakeObjectId, currentTerminalType == TerminalType.DveShuiFeiJi ? Global.AlarmType_IOTEquipment : Global.AlarmType_OtherEquipment);
                var rootpage = (Application.Current.MainPage as MasterDetailPage);
                var mainpage = (rootpage.Detail as MainPage);
                // The first tab must be a NavigationPage whose root is an HMainPage, because both
                // casts are used without a check.
                var selected = mainpage.Children[0]; //取得首个页签
                var homePage = (selected as NavigationPage).RootPage;
                (homePage as HMainPage).initIRequest();

                // Opens the master pane and puts the same MainPage back as Detail, then pops this
                // page.
                rootpage.IsPresented = true;
                rootpage.Detail = mainpage;
                await this.Navigation.PopAsync();
            }
            else
            {
                // Pops first, then reloads the home list, but only if the first tab is a
                // NavigationPage currently showing an HMainPage. Each type check guards the cast
                // after it.
                await this.Navigation.PopAsync();
                if(Application.Current.MainPage is MainPage page)
                {
                    if(page.Children.First() is NavigationPage)
                    {
                        NavigationPage firstPage = (page.Children.First()) as NavigationPage;
                        if(firstPage.CurrentPage is HMainPage)
                        {
                            HMainPage mianpage = (firstPage.CurrentPage) as HMainPage;
                            mianpage.reloadDevice();
                        }
                    }
                }
            }
        }
        #endregion
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // DveShuiFeiJi maps to AlarmType_IOTEquipment and every other type maps to
            // AlarmType_OtherEquipment. This runs each time the page appears.
            this.hubService.JoinAlarmGroup(Global.FakeObjectId, currentTerminalType == TerminalType.DveShuiFeiJi ? Global.AlarmType_IOTEquipment : Global.AlarmType_OtherEquipment);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so the page leaves only through
            // IbtnBack_Click, which also leaves the alarm group.
            return true;
        }
        #region 搜索
        void Search_Clicked(System.Object sender, System.EventArgs e)
        {
            // The local async function lets the handler keep its void signature while it awaits
            // the alert and the request. Search_Clicked returns at the first await.
            async void function()
            {
                String UserId = CacheUtil.GetCacheItem(Global.CacheKey_UserId);
                String currentGroupId = CacheUtil.GetCacheItem(Global.CacheKey_CurrentGroup);

                // Guid.Parse requires the cached user id to be a valid GUID and throws otherwise.
                var searchObj = new SearchDeviceRequest { UserId = Guid.Parse(UserId), TerminalType = currentTerminalType };

                String CollentURL = App.TopServerUrl + "/device/search";

                // With a cached group, its id goes into both the query string and the request
                // body. Without one, the user must confirm a search of all devices, and cancelling
                // ends the search without a request.
                if(String.IsNullOrEmpty(currentGroupId) == false)
                {
                    CollentURL = App.TopServerUrl + "/device/search?groupId=" + currentGroupId;
                    searchObj.GroupId = Guid.Parse(currentGroupId);
                }
                else
                {
                    bool v = await DisplayAlert("提示", "将搜索所有设备", "确定", "取消");
                    if(!v)
                    {
                        return;
                    }
                }

                var param = JsonConvert.SerializeObject(searchObj);
                await App.Http.RequestPostWithMsg(CollentURL,
                    App.CacationData,
                    param,
                    new DataConverter<Response<List<Device>, String>>(),
                    (vb) =>
                    {
                        lbl_GroupName.Text = "";
                        // Both the success and the error path clear the group label and the cached
                        // group id, so the next search without a new pick asks to search all
                        // devices.
                        CacheUtil.SaveCacheItem(Global.CacheKey_CurrentGroup, "");
                        groupView.IsVisible = false;
                        groupStack.IsVisible = false;
                        indicator.IsRunning = false;
                        // Results go to lvwDevices for DveShuiFeiJi and to lvwDevicesType for
                        // DveSanQiSanYaoJi. The title uses "设备" rather than the terminal name.
                        if(currentTerminalType == TerminalType.DveShuiFeiJi)
                        {
                            lvwDevices.ItemsSource = vb.Content;
                            lblTitle.Text = "设备(" + vb.Content.Count + "/" + vb.Content.Count + ")";
                        }
                        else if(currentTerminalType == TerminalType.DveSanQiSanYaoJi)
                        {
                            lvwDevicesType.ItemsSource = vb.Content;
                            lblTitle.Text = "设备(" + vb.Content.Count + "/" + vb.Content.Count + ")";
                        }
                    })
                    .OnError((e) =>
                    {
                        lbl_GroupName.Text = "";
                        CacheUtil.SaveCacheItem(Global.CacheKey_CurrentGroup, "");
                        groupView.IsVisible = false;
                        groupStack.IsVisible = false;
                        indicator.IsRunning = false;
                        // The error entry always goes into lvwDevices, whatever the terminal type.
                        lvwDevices.ItemsSource = null;
                        Device device;
                        lblTitle.Text = "设备(0/0)";
                        device = new Device { Name = (String)e, DeviceState = ImageManager.UnLoadDeviceState, DeviceNumber = "20200821", MacAdress = "001C-DA10-0001" };
                        lvwDevices.ItemsSource = new Device[] { device };
                    })
                    .Await();
            }
            function();
        }
        #endregion
        #region 组织按钮监听
        async void LblAllGroup_Tapped(System.Object sender, System.EventArgs e)
        {
            // Opening the overlay resets the navigation lists and hides the back button, so
            // ParentGroup_Tapped treats the next pick as a top-level one.
            parentGroup_list.Clear();
            datalist.Clear();
            GroupListView.ItemsSource = null;
            groupView.IsVisible = true;
            groupStack.IsVisible = true;
            lblParentGroup.Text = "选择组织";
            ibtnGroupBack.IsVisible = false;
            String UserId = CacheUtil.GetCacheItem(Global.CacheKey_UserId);

            String CollentURL = App.TopServerUrl + "/group/devices?userId=" + UserId;
            await App.Http.RequestGet(CollentURL,
                                        new DataConverter<Response<List<DeviceGroup>, String>>(),
                                        (vb) =>
                                        {
                                            //格式化设备组
                                            var devicePageGroup = new DeviceGroup();
                                            // The wrapper has an empty GroupList and the top-level
                                            // groups as Child. ChildCount is their count, or 0
                                            // when Content is null. After this datalist holds
                                            // exactly this one wrapper.
                                            devicePageGroup.GroupList = new List<DeviceGroup>();
                                            devicePageGroup.Child = vb.Content;
                                            devicePageGroup.ChildCount = vb.Content?.Count ?? 0;
                                            datalist.Add(devicePageGroup);

                                            GroupListView.ItemsSource = vb.Content;
                                        },
                                        (msg) =>
                                        {
                                        });
        }
        #endregion
        #region 返回
        void IbtnGroupBack_Click(System.Object sender, System.EventArgs e)
        {
            List<DeviceGroup> group = GroupListView.ItemsSource as List<DeviceGroup>;
            // Acts only when parentGroup_list has entries and the back button is visible.
            if(parentGroup_list.Count > 0 && ibtnGroupBack.IsVisible == true)
            {
                GroupListView.ItemsSource = parentGroup_list[0].Child;
                // Steps one level up: datalist becomes the wrapper's Child, and parentGroup_list
                // becomes the wrapper's GroupList. If the new parent list is empty, or has one
                // entry, datalist is shown and the back button is hidden.
                parentGroup_list = datalist[0].GroupList;
                datalist = datalist[0].Child;
                //最上级
                if(parentGroup_list.Count == 0)
                {
                    GroupListView.ItemsSource = datalist;
                    ibtnGroupBack.IsVisible = false;
                }
                //回退至一级
                else if(parentGroup_list.Count == 1 && (ibtnGroupBack.IsVisible == true || lblParentGroup.Text == group[0].GroupName))
                {
                    GroupListView.ItemsSource = datalist;
                    ibtnGroupBack.IsVisible = false;
                }
            }
        }
        #endregion
        #region 选择组织按钮监听
        async void ParentGroup_Tapped(System.Object sender, System.EventArgs e)
        {
            List<DeviceGroup> group = GroupListView.ItemsSource as List<DeviceGroup>;
            // With no list shown there is no group to filter by, so nothing is requested.
            if(group == null || group.Count == 0)
            {
                return;
            }
            // The group used is always group[0], the first entry of the shown list. At top level,
            // where the back button is hidden, its id is cached and the header text is copied to
            // lbl_GroupName for Search_Clicked to read.
            if(ibtnGroupBack.IsVisible == false)
            {
                lbl_GroupName.Text = lblParentGroup.Text;
                CacheUtil.SaveCacheItem(Global.CacheKey_CurrentGroup, group[0].GroupId.ToString());
            }
            String UserId = CacheUtil.GetCacheItem(Global.CacheKey_UserId);

            // For user U and group G the URL reads "/device?userId=U&groupId=G&terminalType="
            // followed by the enum's integer.
            String CollentURL = App.TopServerUrl + "/device?userId=" + UserId + "&groupId=" + group[0].GroupId.ToString() + "&" + "terminalType=" + (int)currentTerminalType;
            await App.Http.RequestGetWithMsg(CollentURL,
                new DataConverter<Response<List<Device>, String>>(),
                (vb) =>
                {
                    groupView.IsVisible = false;
                    groupStack.IsVisible = false;
                    indicator.IsRunning = false;
                    if(currentTerminalType == TerminalType.DveShuiFeiJi)
                    {
                        lvwDevices.ItemsSource = vb.Content;
                        lblTitle.Text = "设备(" + vb.Content.Count + "/" + vb.Content.Count + ")";
                    }
                    else if(currentTerminalType == TerminalType.DveSanQiSanYaoJi)
                    {
                        lvwDevicesType.ItemsSource = vb.Content;
                        lblTitle.Text = "设备(" + vb.Content.Count + "/" + vb.Content.Count + ")";
                    }
                })
                .OnError((e) =>
                {
                    groupView.IsVisible = false;
                    groupStack.IsVisible = false;
                    indicator.IsRunning = false;
                    lvwDevices.ItemsSource = null;
                    Device device;
                    device = new Device { Name = (String)e, DeviceState = ImageManager.UnLoadDeviceState, DeviceNumber = "20200821", MacAdress = "001C-DA10-0001" };
                    lvwDevices.ItemsSource = new Device[] { device };
                })
                .Await();
        }
        #endregion
        #region 返回组织选择界面
        void SlBackground_Tapped(System.Object sender, System.EventArgs e)
        {
            // Hides bgStack and groupStack but leaves groupView's visibility unchanged.
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
        }
        #endregion

        #region 设备点击
        void LvwDevices_ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            Device device;
            device = e.SelectedItem as Device;
            if(device == null)
            {
                return;
            }
            (sender as ListView).SelectedItem = null;

            // Replaces the application root with a new MainPage, dropping the current navigation
            // stack, and then opens the detail page with DveShuiFeiJi as the type.
            Application.Current.MainPage = new MainPage();
            (Application.Current.MainPage as MainPage).GoDeviceDetailPage(device, TerminalType.DveShuiFeiJi);
        }
        #endregion
        /// <summary>
        /// Mirrors LvwDevices_ItemSelected but passes DveSanQiSanYaoJi to the detail page.
        /// </summary>
        void LvwLineDevice_ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            Device device;
            device = e.SelectedItem as Device;
            if(device == null)
            {
                return;
            }
            (sender as ListView).SelectedItem = null;

            Application.Current.MainPage = new MainPage();
            (Application.Current.MainPage as MainPage).GoDeviceDetailPage(device, TerminalType.DveSanQiSanYaoJi);
        }
    }
}
