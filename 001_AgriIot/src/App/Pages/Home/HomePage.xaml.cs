/*
 * Home page that reads the cached home element list from local storage and binds it as the page's
 * data. It refreshes on appearance (unless Global.Alarm is set), every 30 seconds through a device
 * timer, and whenever UpdateData is called. GetData is the single refresh path: it stops if no
 * user info is stored, loads the list, fills the weather labels through ShowTips, then assigns
 * BindingContext. The alarm helpers match an environment reading to stored alarm rules by a factor
 * name derived from a remark code and by element id, then compare the numeric value with the
 * rule's threshold. GetAlarmImfo connects both SignalR hubs when needed and caches the alarm rules
 * fetched for the user's key.
 */
using AgriIot.Common;
using AgriIot.Models;
using AgriIot.Pages.AlarmMessage;
using AgriIot.Pages.EquipmentManage;
using AgriIot.Pages.WarningSet;
using AgriIot.Serve;
using AgriIot.Serve.CommunicationServiceProxy;
using AgriIot.Serve.OrganServiceProxy;
using AgriIot.ViewModels.Map;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// 首页
    /// </summary>
    public partial class HomePage : ContentPage , IDataUpdatable
    {
        /// <summary>
        /// Backing field for AllHomeList; GetData replaces it with whatever is stored under
        /// AllHomeList.
        /// </summary>
        private IList<ElementModel> allHomeList;
        /// <summary>
        /// 首页列表
        /// </summary>
        public IList<ElementModel> AllHomeList
        {
            get { return this.allHomeList; }
            set { this.allHomeList = value; }
        }

        CommunicationService communicationService;
        OrganService organService;
        public HomePage()
        {
            InitializeComponent();
            // Returning true keeps the timer repeating every 30 seconds; returning false would
            // stop it after the first tick.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                GetData();
                return true;
            });
            communicationService = new CommunicationService();
            organService = new OrganService();

            // The token source cancels itself 8 seconds after it is created, so its deadline
            // counts from page construction, not from any later request.
            timeOut = new CancellationTokenSource(TimeSpan.FromSeconds(8));
        }

        protected override void OnAppearing()
        {
            // No refresh happens on appearance while Global.Alarm is set; the timer and UpdateData
            // still call GetData.
            if (Global.Alarm) return;
            GetData();

        }

        protected void GetData()
        {
            try
            {
                // Without stored user info nothing is loaded, and BindingContext keeps whatever it
                // held before.
                if (!LocalStorage.ContainsKey(LocalStorageKEY._LocalStorageKEY.UserInfo)) return;
                this.AllHomeList = LocalStorage.Get<IList<ElementModel>>(LocalStorageKEY._LocalStorageKEY.AllHomeList);
                // ShowTips runs before the new list is assigned, so it inspects the BindingContext
                // left by the previous state.
                ShowTips();
                BindingContext = this.AllHomeList;
            }
            catch (Exception e)
            {
                // Any failure while loading is only logged, and the page keeps its current data.
                LogHelper.WriteLog($"首页初始化出错,{e.Message}");
            }
        }

        /// <summary>
        /// 气象
        /// </summary>
        WeatherModel weatherModel;
        private void ShowTips()
        {
            // The as cast gives null when BindingContext is not a WeatherModel, and the method
            // then returns without touching any label.
            weatherModel = BindingContext as WeatherModel;
            if (weatherModel == null) return;
            // The branches differ only in how City is built: Android strips 区 and 市 from the
            // existing name, while other platforms look up AdCode in the stored region dictionary
            // and fall back to 未知.
            if (Device.RuntimePlatform == Device.Android)
            {
                weatherModel.City = weatherModel.City.Replace("区", "").Replace("市", "").Replace("区", "");
                wea_rq.Source = weatherModel.WeatherIcon;
                wea_loc.Text = weatherModel.City;
                lbl_weather.Text = weatherModel.Weather;
                wea_tq.Text = weatherModel.Temperature;
                labl_wea.Text = weatherModel.Weather;
                // Units are appended as text, e.g. Precipitation "2.5" shows "2.5mm" and WindLevel
                // "3" shows "3级".
                lblPrec.Text = weatherModel.Precipitation + "mm";
                lblWind_dir.Text = weatherModel.Wind;
                lblWind_class.Text = weatherModel.WindLevel + "级";
                lblPercent_class.Text = weatherModel.WindSpeed + "%";
            }
            else
            {
                Dictionary<string, string> regions = LocalStorage.Get<Dictionary<string, string>>(LocalStorageKEY._LocalStorageKEY._Region);
                weatherModel.City = regions.GetValueOrDefault(weatherModel.AdCode, "未知");
                wea_rq.Source = weatherModel.WeatherIcon;
                wea_loc.Text = weatherModel.City;
                lbl_weather.Text = weatherModel.Weather;
                wea_tq.Text = weatherModel.Temperature;
                labl_wea.Text = weatherModel.Weather;
                lblPrec.Text = weatherModel.Precipitation + "mm";
                lblWind_dir.Text = weatherModel.Wind;
                lblWind_class.Text = weatherModel.WindLevel + "级";
                lblPercent_class.Text = weatherModel.WindSpeed + "%";
            }
        }

        private void CompareValue(EnvirModel envirModel)
        {
            if (!LocalStorage.ContainsKey(LocalStorageKEY._LocalStorageKEY.AlarmInfo)) return;
            string name = "";
            // Only codes 2001 to 2004 map to a factor name; any other code gives an empty name,
            // which matches only rules whose F_FactorName is also empty.
            switch (envirModel.F_Remark)
            {
                case "2001":
                    name = "空气温度";
                    break;
                case "2002":
                    name = "空气湿度";
                    break;
                case "2003":
                    name = "光照强度";
                    break;
                case "2004":
                    name = "二氧化碳";
                    break;
                default:
                    name = "";
                    break;
            }
            foreach (AlarmInfoModel alarm in LocalStorage.Get<List<AlarmInfoModel>>(LocalStorageKEY._LocalStorageKEY.AlarmInfo))
            {
                // A rule applies only when its factor name matches and the reading's ElementId
                // equals the rule's F_EnabledMark.
                if (name != alarm.F_FactorName || envirModel.ElementId != alarm.F_EnabledMark) continue;

                switch (alarm.F_WarringMethodDcit)
                {
                    case "SmallValue":
                        if (Convert.ToDouble(envirModel.Value) > Convert.ToDouble(alarm.F_Range_One_F_Min))
                        {
                            alarm.F_IfCurrentAlarm = "1";
                        }
                        else
                        {
                            alarm.F_IfCurrentAlarm = "0";
                        }
                        break;
                    case "GreaterValue":
                        if (Convert.ToDouble(envirModel.Value) > Convert.ToDouble(alarm.F_Range_One_F_Max))
                        {
                            alarm.F_IfCurrentAlarm = "1";
                        }
                        else
                        {
                            alarm.F_IfCurrentAlarm = "0";
                        }
                        break;
                    default:
                        break;
                }
            }
            LocalStorage.Add(LocalStorageKEY._LocalStorageKEY.AlarmInfo, LocalStorage.Get<List<AlarmInfoModel>>(LocalStorageKEY._LocalStorageKEY.AlarmInfo));

        }

        private void SettingIcon(EnvirModel envirModel)
        {
            if (!LocalStorage.ContainsKey(LocalStorageKEY._LocalStorageKEY.AlarmInfo)) return;
            // Icons are left unchanged while Global.Alarm is set.
            if (Global.Alarm) return;

            string name = "";
            switch (envirModel.F_Remark)
            {
                case "2001":
                    name = "空气温度";
                    break;
                case "2002":
                    name = "空气湿度";
                    break;
                case "2003":
                    name = "光照强度";
                    break;
                case "2004":
                    name = "二氧化碳";
                    break;
                default:
                    name = "";
                    break;
            }

            // Picks the bound items with the same factor name and element id. ToList gives a List
            // so that FindAll can be used on the bound IList.
            foreach (var item in (BindingContext as IList<ElementModel>).ToList().FindAll(x => x.Name == name && x.ElementId == envirModel.ElementId))
            {
                // The reading's EnvirName property is read through reflection, and an item is
                // skipped unless its Name also equals that value.
                if (item.Name != envirModel.GetType().GetProperty("EnvirName").GetValue(envirModel).ToString()) continue;
                foreach (var alarm in LocalStorage.Get<List<AlarmInfoModel>>(LocalStorageKEY._LocalStorageKEY.AlarmInfo))
                {
                    if (name != alarm.F_FactorName || envirModel.ElementId != alarm.F_EnabledMark) continue;

                    switch (alarm.F_WarringMethodDcit)
                    {
                        case "SmallValue":
                            if (Convert.ToDouble(envirModel.Value) > Convert.ToDouble(alarm.F_Range_One_F_Min))
                            {
                                alarm.F_IfCurrentAlarm = "1";
                                // When several rules match one item, the last rule evaluated
                                // decides IsAlarm, because each one sets it to true or false. Here
                                // F_IfCurrentAlarm is only ever set to "1", never reset to "0".
                                item.IsAlarm = true;
                            }
                            else item.IsAlarm = false;
                            break;
                        case "GreaterValue":
                            if (Convert.ToDouble(envirModel.Value) > Convert.ToDouble(alarm.F_Range_One_F_Max))
                            {
                                alarm.F_IfCurrentAlarm = "1";
                                item.IsAlarm = true;
                            }
                            else item.IsAlarm = false;
                            break;
                        default:
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// 私有告警消息
        /// </summary>
        private async Task<bool> GetAlarmImfo()
        {
            try
            {
                FuaUsersInfoEntity userInfo = LocalStorage.Get<FuaUsersInfoEntity>(LocalStorageKEY._LocalStorageKEY.UserInfo);
                // A missing hub, server or user-info entry is treated as nothing to do and returns
                // true; userInfo is read before this check.
                if (!LocalStorage.ContainsKey(LocalStorageKEY._LocalStorageKEY._CommunicationHub) || !LocalStorage.ContainsKey(LocalStorageKEY._LocalStorageKEY._Server) || !LocalStorage.ContainsKey(LocalStorageKEY._LocalStorageKEY.UserInfo)) return true;
                // Each hub is connected only when its state is not already Connected, so repeated
                // calls reuse live connections.
                if (communicationService.GetConnectionState() != Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected) await communicationService.ConnectionCommunicationHubAsync();
                if (organService.GetConnectionState() != Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected) await organService.ConnectionCommunicationHubAsync();
                // When the user's secret key is not a key in algorithm, no rules are fetched and
                // the cached AlarmInfo stays as it was.
                if (!algorithm.ContainsKey(userInfo.F_SecretKey))
                {
                    return true;
                }
                // Requests the rules whose F_RoleId equals the user's secret key, parses the JSON
                // array reply and converts each element to an AlarmInfoModel.
                // ConfigureAwait(false) lets the rest run off the UI thread, which is fine because
                // it only writes local storage.
                List<AlarmInfoModel> alarmInfo = JArray.Parse(await organService.Api.List4(Storage.ConvertRequest(Operator.And, ("F_RoleId", userInfo.F_SecretKey))).ConfigureAwait(false))
                            .ToArray<JToken>().Select(x => x.ToObject<AlarmInfoModel>()).ToList();
                LocalStorage.Add(LocalStorageKEY._LocalStorageKEY.AlarmInfo, alarmInfo);
                return true;

            }
            catch (TimeoutException)
            {
                // A timeout calls Timer_Times(true), logs and returns false. Other exceptions
                // surface through the returned task to whoever awaits it.
                Timer_Times(true);
                LogHelper.WriteLog($"获取私有告警超时,访问超时");
                return false;
            }
            return false;
        }

        public void SearchRecognizer_Tapped(object sender, EventArgs e)
        {
            MiniProgramLaunchParameters ss = new MiniProgramLaunchParameters("YOUR_MINI_PROGRAM_ID", "pages/healthDetailVsersion1/healthDetailVsersion1");
            // The discard means the open task is not awaited, so failures from OpenAsync are not
            // observed here.
            _ = MiniProgram.OpenAsync(ss);
        }
        public void UserBtn_Clicked(object sender, EventArgs e)
        {
            UserNamePopup popup = new UserNamePopup();
            // End alignment places the popup at the trailing edge of the screen.
            popup.HorizontalOptions = LayoutOptions.End;
            popup.ShowPopup();
        }

        private void sub_userModule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is CollectionView collectionView)
            {
                // The chosen item is taken from the CollectionView's BindingContext rather than
                // from e.CurrentSelection, and its Place text picks the destination. A Place that
                // matches no case does nothing.
                if (collectionView.BindingContext == null) return;

                switch ((collectionView.BindingContext as ElementModel).Place)
                {
                    case "新增摄像机":
                        // PushAsync is not awaited, so the handler returns before the navigation
                        // animation finishes.
                        Navigation.PushAsync(new CameraAddPage(), true);
                        break;
                    case "新增环境监测仪":
                        Navigation.PushAsync(new EnvirAddPage(), true);
                        break;
                    case "新增指标设定":
                        WarningSetIndex.Push(WarningSetIndex.WarningSetDays,nameof(WarningSetIndex.WarningSetDays));
                        break;
                    case "新增预警信息":
                        // Alarm messages are reached by switching pages through SkipThePage(1)
                        // rather than by pushing a new page.
                        PageSwitchingServices.SkipThePage(1);
                        break;
                    default:
                        break;
                }
            }
        }
        private void land_regions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void sub_region_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        public void UpdateData()
        {
            // GetData sets BindingContext and label values, so it is marshalled to the main thread
            // for callers that run on other threads.
            Device.BeginInvokeOnMainThread(() =>
            {
                GetData();
            });
        }
    }
}
