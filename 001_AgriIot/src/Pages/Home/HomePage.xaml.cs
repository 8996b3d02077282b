/*
 * Drives the home screen: it loads device groups with their pump houses and lands, the user's home
 * modules, today's weather, a multi-day forecast and the user's group path, then sends taps on
 * these lists to other pages. The full load runs on the first appearance, or again when
 * IsDataReUpdate is set. After that, every appearance refreshes the lands of the currently
 * selected pump house. Pushed status messages from LoginPage, named "land" and "pump_house",
 * change models in m_listLandData and m_pumphouseDeviceGroup in place on the main thread. These
 * handlers stop updating once m_disposed is set by either back path, which also unsubscribes them.
 */
using AgriIot.Api;
using AgriIot.Pages.Alarm;
using AgriIot.Pages.Home;
using AgriIot.Pages.Home.AgriThing;
using AgriIot.Pages.Home.Device;
using AgriIot.Pages.Home.Expert;
using AgriIot.Pages.Home.FourInfo;
using AgriIot.Pages.Home.ShuifeiJi;
using AgriIot.Pages.Home.Video;
using AgriIot.Pages.Machine;
using AgriIot.Pages.Map;
using AgriIot.Pages.Patrol;
using AgriIot.Serve;
using IOTPlatform.Pages.Home;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Part of IDataUpdatable. Setting it to true makes the next OnAppearing repeat the whole
        /// load, and OnAppearing sets it back to false once that load finishes.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        /// <summary>
        /// Text colour for pump houses whose IsWorking is true, applied in UpdatePumpHouseViews
        /// before the selection check, so a working pump house never shows the selection colour.
        /// </summary>
        private readonly string Irri_LandColor = "#FFFFFF";
        /// <summary>
        /// Text colour for the pump house whose GroupPath matches the one passed to
        /// UpdatePumpHouseViews.
        /// </summary>
        private readonly string Select_LandColor = "#02B49A";
        /// <summary>
        /// Text colour for every other pump house.
        /// </summary>
        private readonly string Normal_LandColor = "#808080";
        private readonly string m_imageGrowPath = "http://203.0.113.10:6010/";
        /// <summary>
        /// 0 until the first full load in OnAppearing completes, then 1; it is an int so it can go
        /// through Thread.VolatileRead and Thread.VolatileWrite.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Holds one entry per device group, built by InitializeAsync and bound as the items of
        /// land_regions. The "pump_house" push handler and UpdatePumpHouseViews change these
        /// entries in place, so the list itself is kept and only cleared and refilled.
        /// </summary>
        private List<DataLogic.PumpHouseModel> m_pumphouseDeviceGroup = new List<DataLogic.PumpHouseModel>();
        /// <summary>
        /// Holds the lands of the group shown in sub_regions. Both RequestMapViewLands and
        /// RequestSubLandsData clear and refill this same instance, and it is handed to sub_regions
        /// as its ItemsSource.
        /// </summary>
        private List<DataLogic.LandDataModel> m_listLandData = new List<DataLogic.LandDataModel>();
        /// <summary>
        /// Set once when the page is left through IbtnBack_Click or the hardware back button. After
        /// that, push handlers skip their updates and neither back path unsubscribes or navigates
        /// again.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Set to the first group by InitializeAsync and replaced when a group is tapped;
        /// OnAppearing reloads its lands on every appearance.
        /// </summary>
        private DataLogic.PumpHouseModel m_currentPumpHouse;
        /// <summary>
        /// Copied into IsShow of each land model created here and not changed anywhere in this
        /// class.
        /// </summary>
        private bool m_isShow = false;
        /// <summary>
        /// Copied into IsHidden of each land model created here and not changed anywhere in this
        /// class.
        /// </summary>
        private bool m_isHidden = true;
        /// <summary>
        /// Subscribes in the constructor rather than in OnAppearing, so pushes are handled from
        /// creation until a back path unsubscribes them.
        /// </summary>
        public HomePage()
        { 
            InitializeComponent();
            AddNotify();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // True on the first appearance, or when another page has set IsDataReUpdate.
            // InitializeAsync runs first because it sets m_currentPumpHouse, which the step below
            // relies on.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await InitializeAsync();
                await GetUserModule();
                await GetOneWeatherInit();
                await GetSevenWeatherInit();
                await GetUserGroupPathAsync();     
                IsDataReUpdate = false;
                // Each loader catches its own exceptions, so this flag is set even when some
                // requests failed; after that, only IsDataReUpdate brings the full load back.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            // On the first appearance this follows InitializeAsync, so the lands of the first
            // group are fetched twice: first the map-view lands, then the detailed ones that
            // replace them.
            if (m_currentPumpHouse != null)
            {
                await UpdateRegionData(m_currentPumpHouse);
            }
            
        }
        /// <summary>
        /// The lock and the m_disposed check make repeated taps harmless: only the first tap
        /// unsubscribes and pops the page.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, DataLogic.MessagePushStatus>(this, "land");
                    MessagingCenter.Unsubscribe<LoginPage, DataLogic.MessagePushStatus>(this, "pump_house");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// The first press unsubscribes and lets the base class handle the back action. Any later
        /// press returns true, which consumes it, so nothing happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, DataLogic.MessagePushStatus>(this, "land");
                    MessagingCenter.Unsubscribe<LoginPage, DataLogic.MessagePushStatus>(this, "pump_house");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Both handlers post their work to the main thread because they change properties of bound
        /// models. Each updates only the first entry with a matching Id, because it breaks after
        /// the match.
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, DataLogic.MessagePushStatus>(this, "land", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                foreach (var t in m_listLandData)
                                {
                                    if (model.Id == t.Id)
                                    {
                                        t.Status = model.Value;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
            MessagingCenter.Subscribe<LoginPage, DataLogic.MessagePushStatus>(this, "pump_house", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                foreach (var t in m_pumphouseDeviceGroup)
                                {
                                    // PumpHouseModel.Id is compared in its string form. Groups
                                    // without a matching pump house got Id 0 in InitializeAsync,
                                    // so a push carrying "0" updates the first of them.
                                    if (model.Id == t.Id.ToString())
                                    {
                                        t.Status = model.Value;
                                        // Recolours the list with the pushed entry's GroupPath
                                        // treated as the highlighted one.
                                        UpdatePumpHouseViews(t);
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }
        /// <summary>
        /// Fills sub_userModule with the modules returned by the server, leaving out Ids 4 and 5.
        /// </summary>
        private async Task GetUserModule()
        {
            var userModules = new List<Api.Models.Weather.UserModule>();
            try
            {
                Api.Models.ArrayResult<Api.Models.Weather.UserModule> userModule = await ApiClient.GetInstance().GetUserModule();
                if (userModule.Status == 0)
                {
                    if (userModule.Result != null)
                    {
                        foreach (var item in userModule.Result)
                        {
                            if (item.Id != 4 && item.Id != 5)
                            {
                                userModules.Add(item);
                            }
                        }
                        // Clears the old binding before the new list is assigned.
                        sub_userModule.ItemsSource = null;
                        sub_userModule.ItemsSource = userModules;
                    }
                }
            }
            catch
            {
            }
            // Covers a failed request, a non-zero status, a null result, or a result made only of
            // Ids 4 and 5; in each case the strip is collapsed to zero height.
            if (userModules.Count == 0)
            {
                sub_userModule.HeightRequest = 0;
            }
        }
        /// <summary>
        /// 获取用户管理的田块
        /// </summary>
        public async Task GetUserGroupPathAsync()
        {
            List<DataLogic.DevGroup> groupObjRoot = new List<DataLogic.DevGroup>();
            try
            {
                Api.Models.ArrayResult<Api.Models.DeviceGroup> Groups = await ApiClient.GetInstance().GetUserDeviceGroupAsync();
                if (Groups.Status == 0)
                {
                    if (Groups.Result != null)
                    {
                        for (int k = 0; k < Groups.Result.Length; k++)
                        {
                            DataLogic.DevGroup group = new DataLogic.DevGroup(Groups.Result[k]);
                            groupObjRoot.Add(group);
                        }
                    }
                }
                else
                {
                    // On a non-zero status, a single default DevGroup is used, so UserGroups
                    // receives that group's default Path. On a zero status with an empty or null
                    // result, the count stays 0 and UserGroups is left unchanged.
                    groupObjRoot = new List<DataLogic.DevGroup>() { new DataLogic.DevGroup() };
                }
                if (groupObjRoot.Count > 0)
                {
                    ApiClient.GetInstance().UserGroups = groupObjRoot[0].Path;
                }
            }
            catch (Exception)
            {
                groupObjRoot = new List<DataLogic.DevGroup>() { new DataLogic.DevGroup() };
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Fills the weather labels: humidity gets a "%" suffix and wind level a unit suffix. On a
        /// non-zero status, the server's Msg is shown instead.
        /// </summary>
        public async Task GetOneWeatherInit()
        {
            try
            {
                Api.Models.EntityResult<Api.Models.Weather.TodayInfo> todayInfo = await ApiClient.GetInstance().GetTodayInfoAsync();
                if (todayInfo != null && todayInfo.Status == 0)
                {
                    wea_rq.Source = todayInfo.Result.Icon;
                    wea_tq.Text = Convert.ToString(todayInfo.Result.Temp);
                    lblPrec.Text = string.Format("{0}%", todayInfo.Result.Humidity);
                    lblWind_dir.Text = string.Format("{0}", todayInfo.Result.WindDir);
                    lblWind_class.Text = string.Format("{0}级", todayInfo.Result.WindLevel);
                    lbl_weather.Text = todayInfo.Result.Condition;
                    lblPercent_class.Text = $"{todayInfo.Result.Rainfall}";
                    wea_loc.Text = todayInfo.Result.Position;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(todayInfo.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("天气获取失败");
            }
        }
        /// <summary>
        /// Only a zero status reaches UpdateWeather. A non-zero status leaves the forecast list as
        /// it was, with no message.
        /// </summary>
        public async Task GetSevenWeatherInit()
        {
            try
            {
                Api.Models.ArrayResult<Api.Models.Weather.Forecast7DaysInfoArray> sevenWeatherInfo = await ApiClient.GetInstance().Get7DayWeatherAsync();
                if (sevenWeatherInfo != null && sevenWeatherInfo.Status == 0)
                {
                    Api.Models.Weather.Forecast7DaysInfoArray[] forecast7DaysInfoArray = sevenWeatherInfo.Result;
                    UpdateWeather(forecast7DaysInfoArray);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("天气获取失败");
            }
        }
        /// <summary>
        /// 更新天气预报
        /// </summary>
        public void UpdateWeather(Api.Models.Weather.Forecast7DaysInfoArray[] models)
        {
             // A null or empty array leaves the current forecast list unchanged.
             if (models == null ||  models.Length == 0) { return; }
                List<Api.Models.Weather.Forecast7DaysInfoArray> listModel = new List<Api.Models.Weather.Forecast7DaysInfoArray>();
                int j = 0;
                foreach (var item in models)
                {
                    item.Icon = item.Icon;
                    item.Days = item.Days;
                    // Copies the server's Days text into PredictDate before the relabelling
                    // overwrites Days, so the original date text is kept.
                    item.PredictDate = item.Days;
                    if (j < 3)
                    {
                        switch (j)
                        {
                            case 0:
                                item.Days = "昨天";
                                break;
                            case 1:
                                item.Days = "今天";
                                break;
                            case 2:
                                item.Days = "明天";
                                break;
                            default:
                                break;
                        }
                        // j only counts up to 3, so from the fourth entry onward the switch is
                        // skipped.
                        j++;
                    }
                    listModel.Add(item);
                }
                this.weather_forever.ItemsSource = listModel;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                // Cleared before the requests so that a repeated load, triggered by
                // IsDataReUpdate, does not add duplicate entries.
                m_pumphouseDeviceGroup.Clear();
                Api.Models.ArrayResult<Api.Models.DeviceGroup> deviceGroups = await ApiClient.GetInstance().GetDeviceGroupAsync();
                Api.Models.ArrayResult<Api.Models.IotPumpHouse> pumpHouses = await ApiClient.GetInstance().GetPumpHousesAsync();
                if (deviceGroups.Status == 0)
                {
                    if (deviceGroups.Result != null && deviceGroups.Result.Length != 0)
                    {
                        foreach (Api.Models.DeviceGroup gp in deviceGroups.Result)
                        {
                            // Pairs the group with the first pump house whose GroupPath begins
                            // with the group's GroupPath. Example: group "A/B" pairs with a house
                            // at "A/B/C". With no match, the entry gets Id 0, Status 0 and an
                            // empty Protocol.
                            Api.Models.IotPumpHouse house = pumpHouses.Result?.FirstOrDefault(p => p.GroupPath.StartsWith(gp.GroupPath));
                            m_pumphouseDeviceGroup.Add(new DataLogic.PumpHouseModel
                            {
                                Id = house?.Id ?? 0,
                                Name = gp.Name,
                                GroupPath = gp.GroupPath,
                                Status = house?.Status ?? 0,
                                Area = gp.Area,
                                Protocol = house?.Protocol ?? string.Empty
                            });
                        }
                        // Only a non-empty result changes the current group; otherwise the
                        // previous m_currentPumpHouse is kept.
                        m_currentPumpHouse = m_pumphouseDeviceGroup[0];
                    }
                    land_regions.ItemsSource = m_pumphouseDeviceGroup;
                    if (m_pumphouseDeviceGroup.Count > 0 && m_pumphouseDeviceGroup[0] != null)
                    {
                        // Loads the light map-view land list for the first group. OnAppearing then
                        // replaces it through UpdateRegionData.
                        await RequestMapViewLands(m_pumphouseDeviceGroup[0], false);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(deviceGroups.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 请求地图数据
        /// </summary>
        private async Task RequestMapViewLands(DataLogic.PumpHouseModel group, bool bDetail)
        {
            try
            {
                m_listLandData.Clear();
                Api.Models.ArrayResult<Api.Models.IotMapLand> Lands = await ApiClient.GetInstance().GetMapViewLandsAsync(group.GroupPath, -1);
                if (Lands.Status == 0)
                {
                    if (Lands.Result != null)
                    {
                        foreach (Api.Models.IotMapLand land in Lands.Result)
                        {
                            m_listLandData.Add(new DataLogic.LandDataModel
                            {
                                Id = land.Id,
                                Name = land.Name,
                                HighHumi = 0.0f,
                                Area = 0.0f,
                                Status = 0,
                                IsShow = m_isShow,
                                IsHidden = m_isHidden
                            });
                        }
                    }
                }
                // Runs even when the status is non-zero, so sub_regions then shows the list that
                // was just cleared, which is empty.
                UpdateSubRegionViews(m_listLandData);
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号或网络异常");
            }
        }
        /// <summary>
        /// 请求地块数据
        /// </summary>
        private async Task RequestSubLandsData(string groupPath)
        {
            if (string.IsNullOrEmpty(groupPath)) { return; }
            try
            {
                m_listLandData.Clear();
                Api.Models.ArrayResult<Api.Models.IotLand> Lands = await ApiClient.GetInstance().GetIotLandsAsync(groupPath, -1);
                if (Lands.Status == 0)
                {
                    if (Lands.Result != null)
                    {
                        foreach (Api.Models.IotLand land in Lands.Result)
                        {
                            m_listLandData.Add(new DataLogic.LandDataModel
                            {
                                Id = land.Id,
                                Name = land.Name,
                                Crop = land.Crop,
                                Area = land.Area,
                                SoilType = land.SoilType,
                                WaterType = land.WaterType,
                                Status = land.Status,
                                CreateTime = land.CreateTime,
                                GroupPath = land.GroupPath,
                                HighHumi = land.HighHumi,
                                IsHidden = m_isHidden,
                                IsShow = m_isShow
                            });
                        }
                    }
                }
                else
                {
                    // A non-zero status shows the server's Msg and still updates the view with the
                    // cleared, empty list below.
                    DependencyService.Get<IMessage>().ShortAlert(Lands.Msg);
                }
                UpdateSubRegionViews(m_listLandData);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 刷新区域数据
        /// </summary>
        private async Task UpdateRegionData(DataLogic.PumpHouseModel pumpHouse)
        {
            if(pumpHouse == null || string.IsNullOrEmpty(pumpHouse.GroupPath)) { return; }

            try
            {
                UpdatePumpHouseViews(pumpHouse);
                await RequestSubLandsData(pumpHouse.GroupPath);
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 刷新水泵房
        /// </summary>
        private void UpdatePumpHouseViews(DataLogic.PumpHouseModel pumpHouse)
        {
            // Colour priority per entry: working first, then the entry matching pumpHouse, then
            // normal. The action is posted to the main thread because SelTextColor is bound.
            var action = new Action(() =>
            {
                foreach (var device in m_pumphouseDeviceGroup)
                {
                    if (device.IsWorking)
                    {
                        device.SelTextColor = Irri_LandColor;
                    }
                    else if (device.GroupPath == pumpHouse.GroupPath)
                    {
                        device.SelTextColor = Select_LandColor;
                    }
                    else
                    {
                        device.SelTextColor = Normal_LandColor;
                    }
                }
            });
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
        /// <summary>
        /// 刷新地块
        /// </summary>
        private void UpdateSubRegionViews(List<DataLogic.LandDataModel> list)
        {
            var action = new Action(() =>
            {
                // Setting null first makes the view rebind even though the same m_listLandData
                // instance is passed again.
                sub_regions.ItemsSource = null;
                sub_regions.ItemsSource = list;
                // Row count: for example, 5 lands give ceil(5 / 2) = 3 rows. That yields 3 × 90 +
                // 40 = 310 on iOS and 3 × 90 − 10 = 260 on Android. On other platforms the raw row
                // count is used as the height.
                int groupCount = decimal.ToInt32(Math.Ceiling((list.Count / (decimal)2)));
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    groupCount = groupCount * 90 + 40;
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    groupCount = groupCount * 90 - 10;
                }
                sub_regions.HeightRequest = groupCount;
            });
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
        /// <summary>
        /// 区域设备列表选择变更
        /// </summary>
        private async void land_regions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this handler again with an empty
            // selection, which this pattern match skips.
            if (e.CurrentSelection.FirstOrDefault() is DataLogic.PumpHouseModel pumpHouse)
            {
                m_currentPumpHouse = pumpHouse;
                await UpdateRegionData(m_currentPumpHouse);
            }
            // Clears the selection so tapping the same group again still fires the handler.
            land_regions.SelectedItem = null;
        }
        /// <summary>
        /// 营养田列表选择变更
        /// </summary>
        private void sub_region_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Opens the device page for the tapped land. Clearing the selection afterwards allows
            // the same land to be opened again.
            if (e.CurrentSelection.FirstOrDefault() is DataLogic.LandDataModel landData)
            {
                Navigation.PushAsync(new Map.LandDevicesPage(landData));
            }
            (sub_regions as CollectionView).SelectedItem = null;
        }
        /// <summary>
        /// 打开全局查询页面
        /// </summary>
        private void SearchRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceSearchPage());
        }
        private  void UserBtn_Clicked(object sender, EventArgs e)
        { 
            Navigation.PushAsync(new UserSettingPage());//用户中心
        }
        /// <summary>
        /// 打开水泵机设备页面 
        /// </summary>
        private async void Shoubu_Clicked(object sender, EventArgs e)
        {
            if (sender is ImageButton btn && btn.BindingContext is DataLogic.PumpHouseModel itemModel)
            {
                switch (itemModel.Protocol)
                {
                    case "OneNET_HB":
                        try
                        {
                            // This protocol needs the device's LinkUrl, so the device info is
                            // fetched first. Exceptions from the fetch or the navigation are
                            // swallowed without a message.
                            var deviceInfo = await ApiClient.GetInstance().GetDeviceInfoAsync(itemModel.Id);
                            if (deviceInfo.Status == 0)
                            {
                                var dvsj = deviceInfo.Result;
                                if (dvsj != null)
                                {
                                    await Navigation.PushAsync(new DantongdaoShuifeijiPage(itemModel.Name, itemModel.Id, dvsj.LinkUrl));
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert(deviceInfo.Msg);
                            }
                        }
                        catch { }
                        break;
                    case "MQTT_CDZP":
                        // The MQTT pages receive the model's IsOnline state as read at the moment
                        // of the tap.
                        await Navigation.PushAsync(new MQTTDevicePage(itemModel.Name, itemModel.Id, itemModel.IsOnline));
                        break;
                    case "MQTT_TZ":  
                        await Navigation.PushAsync(new ShuifeiJiControlPage(itemModel.Name, itemModel.Id, itemModel.IsOnline));
                        break;
                }
            }
        }
        /// <summary>
        /// 跳转设备预警详细页面
        /// </summary>
        private void AlarmCarousel_Tapped(object sender, EventArgs e)
        {
            // Acts only on a Grid whose BindingContext is an AlarmDataModel. An entry with an
            // empty Id shows a message instead of navigating.
            if (sender is Grid grid)
            {
                var alarmData = grid.BindingContext as DataLogic.AlarmDataModel;
                if (alarmData != null)
                {
                    if (!string.IsNullOrEmpty(alarmData.Id))
                    {
                        Navigation.PushAsync(new AlarmAckInfoPage(alarmData, this));
                    }
                    else DependencyService.Get<IMessage>().ShortAlert("暂无报警数据");
                }
            }
        }
        /// <summary>
        /// 跳转首页模块操作
        /// </summary>
        private void sub_userModule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.FirstOrDefault() is Api.Models.Weather.UserModule userModule)
            {
                switch (userModule.Id)
                {
                    case 1:
                        DependencyService.Get<IMessage>().ShortAlert($"产业一张图模块暂未开放");
                        break;
                    case 5:
                        DependencyService.Get<IMessage>().ShortAlert($"深思大脑模块暂未开放");
                        break;
                    case 6:
                        Navigation.PushAsync(new AgriManagePage());
                        break;
                    case 7:
                        // The constructor arguments are fixed values here and do not depend on the
                        // tapped module.
                        Navigation.PushAsync(new DveShuiFeiJiPage(28,true));
                        break;
                    case 9:
                        Navigation.PushAsync(new VideoPage());
                        break;
                    case 10:
                        DependencyService.Get<IMessage>().ShortAlert($"灾害防控模块暂未开放");
                        break;
                    case 11:
                        Navigation.PushAsync(new AgriMachinePage());
                        break;
                    case 14:
                        Navigation.PushAsync(new ExpertPage());
                        break;
                    case 15:
                        DependencyService.Get<IMessage>().ShortAlert($"溯源模块暂未开放");
                        break;
                    case 16:
                        Navigation.PushAsync(new FourInfoPage());
                        break;
                    case 17:
                        DependencyService.Get<IMessage>().ShortAlert($"土地流转模块暂未开放");
                        break;
                    case 18:
                        Navigation.PushAsync(new LandConverPage());
                        break;
                    case 19:
                        Navigation.PushAsync(new PatrolPage());
                        break;
                    case 20:
                        DependencyService.Get<IMessage>().ShortAlert($"应急预警模块暂未开放");
                        break;
                    case 21:
                        Navigation.PushAsync(new MapPage());
                        break;
                    case 22:
                        DependencyService.Get<IMessage>().ShortAlert($"农业培训模块暂未开放");
                        break;
                    default:
                        DependencyService.Get<IMessage>().ShortAlert($"模块暂未开放");
                        break;
                }
            }
            sub_userModule.SelectedItem = null;
        }
    }
}
