/*
 * Shows monitoring data for one station at a time: on appearing it loads the station list and
 * picks the first station, loads that station's first video and its device points grouped for the
 * collection view, then loads the plant list and the current growth period of the first plant,
 * which the report button needs. The m_dataLoad flag is set only after both loads finish and is
 * cleared again on disappearing, so each return to the page reloads. A dimmed overlay lists the
 * stations, and choosing one reloads its video and points. Request failures and non-zero statuses
 * show short alerts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.FourInfo
{

    /// <summary>
    /// 四情
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FourInfoPage : ContentPage
    {
        /// <summary>
        /// 监测站
        /// </summary>
        readonly List<MonitorStation> m_monitorStations = new List<MonitorStation>();

        /// <summary>
        /// 监测数据
        /// </summary>
        readonly List<DevicePointsCollGroup> m_listDevice = new List<DevicePointsCollGroup>();

        /// <summary>
        /// 获取数据的标准
        /// </summary>
        int m_dataLoad;

        /// <summary>
        /// 作物生长周期
        /// </summary>
        CurrentPeriod m_currentPeriod;

        /// <summary>
        /// 当前监测站
        /// </summary>
        MonitorStation m_currentStation;

        /// <summary>
        /// 初始化
        /// </summary>
        public FourInfoPage()
        {
            InitializeComponent();
            // Black at 0.7 alpha gives the half-transparent backdrop that ShowPlantsView shows
            // behind the station picker.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        /// <summary>
        /// 界面加载显示，请求数据
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Comparing with 0 and writing 0 reads the flag atomically without changing it.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                // Stations load first, and that call also loads the video and points; plants and
                // the growth period load after.
                await RequestMonitorStationsData();
                await RequestPlantsData();
                // The flag becomes 1 only if it is still 0, and only once both awaits have
                // completed.
                Interlocked.CompareExchange(ref m_dataLoad, 1, 0);
            }
        }

        /// <summary>
        /// 界面卸载消失
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The flag goes back to 0 only from 1, so the next OnAppearing loads everything again.
            Interlocked.CompareExchange(ref m_dataLoad, 0, 1);
        }


        /// <summary>
        /// 获取监测站数据
        /// </summary>
        async Task RequestMonitorStationsData()
        {
            try
            {
                var monitorStationResult = await ApiClient.GetInstance().GetMonitorStationsAsync();
                // Status 0 counts as success; any other status shows the server's Msg instead.
                if (monitorStationResult.Status == 0)
                {
                    var monitorStations = monitorStationResult.Result;
                    // A null or empty result leaves the previous list, current station and label
                    // unchanged.
                    if (monitorStations != null && monitorStations.Length > 0)
                    {
                        m_monitorStations.Clear();
                        m_monitorStations.AddRange(monitorStations);
                        // The first station returned becomes the default selection.
                        m_currentStation = monitorStations[0];
                        lbl_crop.Text = m_currentStation.Name;
                        await RequestMonitorStationVideosData(m_currentStation);
                        await RequestDevicePointsData(m_currentStation);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(monitorStationResult.Msg);
                }
            }
            catch
            {
                // Exceptions thrown by the station request are reported as a fixed network-error
                // alert; the nested video and points calls catch their own.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取监测站摄像
        /// </summary>
        /// <param name="monitorStation">监测站</param>
        async Task RequestMonitorStationVideosData(MonitorStation monitorStation)
        {
            try
            {
                var monitorStationVideoResult = await ApiClient.GetInstance().GetMonitorStationVideosAsync(monitorStation.Id);
                if (monitorStationVideoResult.Status == 0)
                {
                    var monitorStationVideos = monitorStationVideoResult.Result;
                    if (monitorStationVideos != null && monitorStationVideos.Length > 0)
                    {
                        // Only the first video is used, and an empty Url leaves the player's
                        // previous source in place.
                        var monitorStationVideo = monitorStationVideos[0];
                        if (!string.IsNullOrEmpty(monitorStationVideo.Url))
                            video_view.Source = FormsVideoLibrary.VideoSource.FromUri(monitorStationVideo.Url);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(monitorStationVideoResult.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取监测站设备监测点
        /// </summary>
        /// <param name="monitorStation">监测站</param>
        async Task RequestDevicePointsData(MonitorStation monitorStation)
        {
            // Starts at 1, so with no data the height below works out to 65 * 1 - 15 = 50.
            var lines = 1;
            try
            {
                // The list and view are cleared before the request, so a failed or empty response
                // leaves the view empty rather than showing the old station's points.
                m_listDevice.Clear();
                coll_fourInfo.ItemsSource = null;
                var devicePointsResult = await ApiClient.GetInstance().GetMonitorStationPointsDeviceAsync(monitorStation.Id);
                if (devicePointsResult.Status == 0)
                {
                    var devicePoints = devicePointsResult.Result;
                    if (devicePoints != null && devicePoints.Length > 0)
                    {
                        foreach (var x in devicePoints)
                        {
                            // Each point adds one to the count; group headers are not counted
                            // separately.
                            lines += x.Points.Length;
                            var group = new DevicePointsCollGroup(x.Name, x.Points.ToList());
                            m_listDevice.Add(group);
                        }
                        coll_fourInfo.ItemsSource = m_listDevice;
                        // Items sit two per row, e.g. devices with 3 and 2 points give 1 + 3 + 2 =
                        // 6, and ceil(6 / 2) = 3 rows.
                        lines = decimal.ToInt32(Math.Ceiling(lines / 2m)); //获取行数
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(devicePointsResult.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Runs after the try/catch, so the height is set on success and failure alike; 3 rows
            // give 65 * 3 - 15 = 180.
            coll_fourInfo.HeightRequest = 65 * lines - 15;  //------------设置的高度
        }

        /// <summary>
        /// 获取植物品种数据
        /// </summary>
        async Task RequestPlantsData()
        {
            try
            {
                // An empty string is passed, and only the first plant returned is used for the
                // growth period.
                var plantResult = await ApiClient.GetInstance().GetPlantsAsync("");
                if (plantResult.Status == 0)
                {
                    var plants = plantResult.Result;
                    if (plants != null && plants.Length > 0)
                    {
                        var plant = plants[0];
                        await RequestCurrentPeriodData(plant);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(plantResult.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取当前生长周期
        /// </summary>
        /// <param name="plant">植物品种</param>
        async Task RequestCurrentPeriodData(Plant plant)
        {
            try
            {
                var currentPeriodResult = await ApiClient.GetInstance().GetCurrentPeriodAsync(plant.Id);
                // A non-zero status shows no alert here, and a null result keeps any previously
                // loaded period.
                if (currentPeriodResult.Status == 0)
                {
                    var currentPeriod = currentPeriodResult.Result;
                    if (currentPeriod != null)
                    {
                        m_currentPeriod = currentPeriod;
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回上一界面
        /// </summary>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 报告
        /// </summary>
        void Report_Click(object sender, EventArgs e)
        {
            // Until a growth period has loaded, tapping report does nothing.
            if (m_currentPeriod != null)
                Navigation.PushAsync(new Expert.TextReportPage(m_currentPeriod));
        }

        /// <summary>
        /// Tapping the dimmed background closes the station picker.
        /// </summary>
        void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(false);
        }

        /// <summary>
        /// 隐藏显示监测站选择
        /// </summary>
        void ShowPlantsView(bool bShow)
        {
            // Backdrop, container and list are always shown or hidden together.
            bgStack.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }


        /// <summary>
        ///  监测站获取焦点
        /// </summary>
        void Plant_Focused(object sender, FocusEventArgs e)
        {
            // The keyboard is hidden so focusing the entry opens the picker instead of taking
            // typed text.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is CustomEntry entry && entry.IsFocused)
            {
                // The picker lists the stations held from the last successful station request.
                plant_listview.ItemsSource = m_monitorStations;
                ShowPlantsView(true);
            }
        }

        /// <summary>
        /// 监测站
        /// </summary>
        void Crop_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(true);
            plant_listview.ItemsSource = m_monitorStations;
        }


        /// <summary>
        /// 选择监测站
        /// </summary>
        async void Plants_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The picker closes before the new station's data is requested.
            ShowPlantsView(false);
            var monitorStation = e.SelectedItem as MonitorStation;
            if (monitorStation != null)
            {
                m_currentStation = monitorStation;
                lbl_crop.Text = m_currentStation.Name;
                await RequestMonitorStationVideosData(m_currentStation);  //获取摄像头
                await RequestDevicePointsData(m_currentStation);
            }
            // Clearing the selection lets the same station be picked again; it raises this handler
            // once more with a null item, which the check above ignores.
            plant_listview.SelectedItem = null;
        }
    }
}
