/*
 * Shows the data points of one device and opens detail pages for them. The constructor stores the
 * device's id, IMEI and name. The first time the page appears, PointInitAsync builds the point
 * list and then RequestProtocal fetches the protocol; the m_dataLoad flag stops later appearances
 * from loading again. The points are kept by Id in m_dictionary and shown in OrderNo order.
 * Tapping a point opens its history page. The back button and back key are both guarded by
 * m_switchesNumber and m_disposed, under a lock on the page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage1 : ContentPage
    {
        #region Data Fields
        /// <summary>
        /// 是否已经释放
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// When false, both back paths show an alert and keep the page open.
        /// </summary>
        private bool m_switchesNumber = true;

        /// <summary>
        /// 设备ID
        /// </summary>
        private int m_deviceId = 0;
        /// <summary>
        /// 设备IMEI
        /// </summary>
        private string m_devImei = null;
        /// <summary>
        /// 设备名
        /// </summary>
        private string m_devName = null;

        /// <summary>
        /// 指定位置的记录点
        /// </summary>
        private PointDataModel m_selectModel = null;

        /// <summary>
        /// 是否已经加载数据
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// Stays null until RequestProtocal gets a status 0 reply. It is passed to
        /// PlantConditionMorePage as it stands, so that page can get null.
        /// </summary>
        private string m_protocal = null;
        /// <summary>
        /// Holds the point models keyed by point Id. Its enumeration order is not defined, so the
        /// list is sorted by OrderNo before it is shown.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        private readonly List<PointDataModel> m_pointArray = new List<PointDataModel>();
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        #endregion
        public string Com_None = "功能未开启";

        /// <summary>
        /// id is used for the API calls, comCode as the IMEI, and name as the page title.
        /// </summary>
        public PlantConditionPage1(string name, string comCode, int id)
        {
            InitializeComponent();

            m_deviceId = id;
            m_devImei = comCode;
            m_devName = name;

            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set only after both requests finish. Returning from a pushed page
            // triggers OnAppearing again but does not reload.
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await PointInitAsync();
                await RequestProtocal();

                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        private async Task RequestProtocal()
        {
            var result = await ApiClient.GetInstance().GetDeviceInfoAsync(m_deviceId);
            // A null result or a nonzero status leaves m_protocal unchanged. Exceptions are not
            // caught here.
            if (result != null && result.Status == 0)
            {
                m_protocal = result.Result.Protocol;
            }
        }

        /// <summary>
        /// 点位初始化
        /// </summary>
        private async Task PointInitAsync()
        {
            try
            {
                // Id 0 means no device, so nothing is requested and the list stays empty.
                if (0 != m_deviceId)
                {
                    var result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                    if (result.Status == 0)
                    {
                        var list = result.Result;
                        if (null != list)
                        {
                            // Clearing first lets a repeated load replace the old models instead
                            // of merging with them.
                            m_dictionary.Clear();

                            // The 1-based position in the server's list picks the icon, not the
                            // point's Id or name.
                            int i = 1;
                            foreach (var point in list)
                            {
                                var model = new PointDataModel
                                {
                                    Id = point.Id,
                                    Name = point.Name,
                                    SignalType = point.SignalType,
                                    DataType = point.DataType,
                                    RwMode = point.RwMode,
                                    Value = point.Value,
                                    Unit = point.Unit,
                                    UpdateTime = point.UpdateTime
                                };



                                // Example: with eight points, positions 3 and 4 get the voltage
                                // icon, position 5 gets the home_sp icon and position 7 gets the
                                // rain icon. The others get no image.
                                switch (i)
                                {
                                    case 3:
                                    case 4:
                                        model.Image = "bz_voltage.png";

                                        break;
                                    case 5:
                                        model.Image = "home_sp.png";

                                        break;
                                    case 7:
                                        model.Image = "killlamp_rain.png";
                                        // Example: a Value whose text is "0" gives the first label
                                        // and "1" gives the second. Non-numeric text makes Convert
                                        // throw, which goes to the catch below.
                                        model.BooleanLamp = (Convert.ToInt32(point.Value.ToString()) == 0) ? "无雨" : "有雨";
                                        break;
                                }

                                // The counter advances even when TryAdd below fails. Example: Ids
                                // 10, 11, 10 store two models with OrderNo 1 and 2, and the third
                                // point is dropped.
                                model.OrderNo = i++;


                                // On a duplicate Id, the first model is kept.
                                m_dictionary.TryAdd(model.Id, model);
                            }

                            // The sorted copy fixes the display order. ItemsSource is set only
                            // when the list is not null.
                            CvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Network errors and conversion errors both end here. If the failure comes after
                // the clear, the dictionary is left partly filled, but ItemsSource keeps its
                // earlier value.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Turns the numeric text of Value into a status label for codes 0 to 29. Other numbers
        /// leave BooleanLamp unchanged. Non-numeric text throws FormatException, and a null Value
        /// throws NullReferenceException.
        /// </summary>
        private void GetModelValue(PointDataModel model)
        {
            var type = Convert.ToInt32(model.Value.ToString());
            switch (type)
            {
                case 0:
                    model.BooleanLamp = "无动作";
                    break;

                case 1:
                    model.BooleanLamp = "雨仓开";
                    break;

                case 2:
                    model.BooleanLamp = "雨仓关";
                    break;

                case 3:
                    model.BooleanLamp = "加热烘烤开";
                    break;

                case 4:
                    model.BooleanLamp = "加热烘烤关";
                    break;

                case 5:
                    model.BooleanLamp = "虫仓漏虫开";
                    break;

                case 6:
                    model.BooleanLamp = "虫仓漏虫关";
                    break;

                case 7:
                    model.BooleanLamp = "振动电机关";
                    break;

                case 8:
                    model.BooleanLamp = "振动电机开";
                    break;

                case 9:
                    model.BooleanLamp = "传送带接虫位置";
                    break;

                case 10:
                    model.BooleanLamp = "传送带拍照位置";
                    break;

                case 11:
                    model.BooleanLamp = "传送带完成清理";
                    break;

                case 12:
                    model.BooleanLamp = "拍照中";
                    break;

                case 13:
                    model.BooleanLamp = "拍照关闭";
                    break;

                case 14:
                    model.BooleanLamp = "灯管开";
                    break;

                case 15:
                    model.BooleanLamp = "灯管关";
                    break;

                case 16:
                    model.BooleanLamp = "复位整机";
                    break;

                case 17:
                    model.BooleanLamp = "设备紧急停止";
                    break;

                case 18:
                    model.BooleanLamp = "设备紧急停止恢复";
                    break;

                case 19:
                    model.BooleanLamp = "请求本机信息";
                    break;

                case 20:
                    model.BooleanLamp = "光控状态";
                    break;

                case 21:
                    model.BooleanLamp = "时控状态";
                    break;

                case 22:
                    model.BooleanLamp = "旋转仓计数";
                    break;

                case 23:
                    model.BooleanLamp = "选择仓复位";
                    break;

                case 24:
                    model.BooleanLamp = "清理后拍照完成";
                    break;

                case 25:
                    model.BooleanLamp = "上仓门开";
                    break;

                case 26:
                    model.BooleanLamp = "上仓门关";
                    break;

                case 27:
                    model.BooleanLamp = "拍照就绪";
                    break;

                case 28:
                    model.BooleanLamp = "振动关闭";
                    break;

                case 29:
                    model.BooleanLamp = "振动开启";
                    break;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock on the page together with m_disposed means that a double tap calls PopAsync
            // only once.
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");

                    return;
                }

                if (!m_disposed)
                {
                    // PopAsync is not awaited, so the flag is set right after the pop starts.
                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        private void text_Click(object sender, EventArgs e)
        {
            // Only a Grid whose BindingContext is a point model opens a page. Any other sender is
            // ignored.
            var position = sender as Grid;
            if (null != position)
            {
                var data = position.BindingContext as PointDataModel;
                if (null != data)
                {
                    // The history page is identified by the point's Id, with the name and unit
                    // shown.
                    Navigation.PushAsync(new HistoricalDataPage(data.Id, data.Name, data.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Only the device id is passed, so the info page loads its own data.
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms that the press was handled, so the page stays.
        /// Returning the base result allows the default pop.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");

                    return true;
                }

                if (!m_disposed)
                {
                    m_disposed = true;

                    // This applies only the first time. Any later press falls through and is
                    // swallowed by the final return true.
                    return base.OnBackButtonPressed();
                }
            }

            return true;
        }

        /// <summary>
        /// Behaves the same as text_Click: it opens the history page of the tapped point.
        /// </summary>
        private void First_Switch_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var position = sender as Grid;
            if (null != position)
            {
                var data = position.BindingContext as PointDataModel;
                if (null != data)
                {
                    Navigation.PushAsync(new HistoricalDataPage(data.Id, data.Name, data.Unit));
                }
            }
        }

        private void More_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // If the protocol request has not finished or has failed, null is passed as the
            // protocol.
            Navigation.PushAsync(new PlantConditionMorePage(m_devImei, m_devName, m_protocal));
        }
    }
}
