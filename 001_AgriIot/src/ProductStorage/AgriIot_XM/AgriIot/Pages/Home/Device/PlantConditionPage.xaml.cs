/*
 * Shows one device's monitoring screen: a list of its data points, the latest pest-image record,
 * and one power switch point the user can toggle. The first OnAppearing subscribes to pushed
 * analog and digital messages, then loads points, the image record and the protocol in that order.
 * Pushed values update the shared PointDataModel objects in place on the main thread. A toggle
 * sends a value, marks the point busy and blocks further toggles and leaving the page until a
 * matching push or a 25-second timeout cancels its token. Both back paths unsubscribe and set
 * m_disposed, so callbacks that arrive later do nothing.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// 植物生长环境监控
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
        /// <summary>
        /// Online state passed in at construction and never refreshed here; Switch_Tapped refuses
        /// toggles while it is false.
        /// </summary>
        private bool m_isOnline;
        // 指示是否已被释放
        private bool m_disposed = false;
        // 防止页面刚显示就删除的问题
        private int m_dataLoad;
        // 设备编号
        private int m_deviceId;
        // 设备Imei
        private string m_devImei;
        // 设备名称
        private string m_devName;
        // 是否都能操作控制
        private bool m_switchesNumber = true;
        // 用于保存设备点位的字典
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// Holds every point except the switch point and feeds the list view, while m_dictionary
        /// holds all points, so a push for either kind of point finds its model.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_pointTionary = new ConcurrentDictionary<long, PointDataModel>();
        // 取消按钮操作时
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        private PointDataModel m_selectModel;

        /// <summary>
        /// Stays null if the device-info request fails or returns a nonzero status, and is passed
        /// as is to the "more" page.
        /// </summary>
        private string m_protocal;

        /// <summary>
        /// Shown in both the kind and total labels when the image record carries no result.
        /// </summary>
        public string Com_None = "功能未开启";
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="comCode"></param>
        public PlantConditionPage(string name, string comCode, int id, bool isOnline)
        {
            // Must run first, because it creates the named elements such as lblTitle that the next
            // lines use.
            InitializeComponent();
            m_deviceId = id;
            m_devImei = comCode;
            m_devName = name;
            lblTitle.Text = name;
            m_isOnline = isOnline;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing fires again on return from the history, info and more pages, so this
            // flag keeps subscriptions from being added twice and the list from being rebuilt. It
            // is set only after all three loads finish.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // 注册消息
                AddNotify();
                // Subscriptions come before the points load, and pushes that arrive before
                // m_dictionary is filled are dropped by the id lookup.
                await PointInitAsync();
                // 显示图像识别信息
                await RequestImages();
                await RequestProtocal();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        /// <summary>
        /// 增加消息
        /// </summary>
        private void AddNotify()
        {
            // 模拟消息
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Marshals to the main thread because the handler changes bound models. The lock
                // and the m_disposed check stop updates once a back path has run.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            // Pushes for unknown point ids are ignored. Cancelling the pending
                            // token fires the callback registered in Switch_Tapped, which removes
                            // the token and allows toggles again.
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel pointModel))
                            {
                                // 更新数据
                                pointModel.Value = model.Value;
                                pointModel.UpdateTime = model.Time;
                                pointModel.Switching1 = false;
                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cts))
                                {
                                    // 取消控制
                                    cts.Cancel();
                                }
                            }
                        }
                        catch (Exception) {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });

            // 数字消息回调
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            // Same flow as the analog handler, except the numeric value is turned
                            // into text, because the model stores Value as a string.
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel pointModel))
                            {
                                // 更新数据
                                pointModel.Value = model.Value.ToString();
                                pointModel.UpdateTime = model.Time;
                                pointModel.Switching1 = false;

                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cts))
                                {
                                    // 取消控制
                                    cts.Cancel();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }
        /// <summary>
        /// 获取协议
        /// </summary>
        /// <returns></returns>
        private async Task RequestProtocal() {
            EntityResult < IotDevice > result = await ApiClient.GetInstance().GetDeviceInfoAsync(m_deviceId);
            // With status 0, result.Result is read without a null check.
            if (result != null && result.Status == 0) m_protocal = result.Result.Protocol;
        }
        /// <summary>
        /// 病虫图像识别
        /// </summary>
        /// <returns></returns>
        private async Task RequestImages() {
            try
            {
                PestImage result = await ApiClient.GetInstance().GetLastPestImgRecordByIdAsync(m_devImei);
                // A null Imei leaves the grid unbound and the labels unchanged. A record without a
                // Result shows Com_None in both labels.
                if (result.Imei != null)
                {
                    pestimg_grid.BindingContext = result;
                    if (result.Result == null)
                    {

                        lbl_kind.Text = Com_None;
                        lbl_total.Text = Com_None;
                        return;
                    }

                    lbl_kind.Text = result.Result.kind.ToString();
                    lbl_total.Text = result.Result.total.ToString();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }           
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        private async Task PointInitAsync()
        {
            // An id of 0 skips loading, so the list stays empty.
            if (m_deviceId != 0)
            {
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    IotPoint[] points = result.Result;
                    if (points != null)
                    {

                    
                    // Cleared before refilling so that a repeated load keeps no stale points.
                    m_dictionary.Clear();
                    m_pointTionary.Clear();
                    PointDataModel pointDataModel = null;
                    PointDataModel pointData = null;
                    int i = 1;
                    foreach (IotPoint point in points)
                    {
                        pointDataModel = new PointDataModel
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
                        // Numbers points from 1 in server order, because
                        // ConcurrentDictionary.Values has no order. Example: A, power, B get 1, 2,
                        // 3, and the list shows A(1), B(3).
                        pointDataModel.OrderNo = i++;
                        // Every point whose name contains this text is kept out of the list. If
                        // several match, the last one becomes the switch binding.
                        if (pointDataModel.Name.Contains("屏幕电源"))
                        {
                            pointData = pointDataModel;
                        }
                        else
                        {
                            m_pointTionary.TryAdd(pointDataModel.Id, pointDataModel);
                        }
                        m_dictionary.TryAdd(pointDataModel.Id, pointDataModel);
                    }

                    if (pointData != null)
                    {
                        // Parses Value as an integer, where nonzero means true: "1" gives true and
                        // "0" gives false. Text that is not numeric throws here.
                        pointData.BooleanValue = Convert.ToBoolean(Convert.ToInt32(pointData.Value));
                        grid_switch.BindingContext = pointData;
                    }
                    // ToList takes a snapshot of the values, so later changes to the values arrive
                    // through the same model objects rather than through a new list.
                    CvwPoints.ItemsSource = m_pointTionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }

        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Shares the lock with the push handlers. While a toggle is pending, leaving is
            // refused so the token callback and pushes still have a live page to update.
            lock (this)
            {
                // 有任务正在执行
                if (m_switchesNumber == false)
                {                    
                    DependencyService.Get<Serve.IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    // PopAsync is not awaited, and m_disposed is set right after it starts.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Tapping a point row opens that point's history using its id, name and unit.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            if (sender is Grid grid  &&
                   grid.BindingContext is PointDataModel point)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name,point.Unit));
            }
        }




        // 更多按钮事件
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }


        // 虚拟按键事件
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press when a toggle is pending or the page
            // has already been released; otherwise the base class performs the navigation.
            lock (this)
            {
                // 有任务正在执行
                if (m_switchesNumber == false)
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("任务正在执行");
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        /// <summary>
        /// Opens the history page for the switch point, in the same way text_Click does for list
        /// rows.
        /// </summary>
        private void First_Switch_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is PointDataModel point)
                {
                    Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
                }
            }
        }
        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Permission levels above 3 are refused before any other check.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // m_switchesNumber is false while any toggle is pending, so only one switch command is
            // in flight per page.
            if (m_switchesNumber) {
                if (sender is StackLayout stackLayout &&
                stackLayout.BindingContext is PointDataModel point)
                {
                    if (m_isOnline)
                    {
                        if (point.Switching1)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the opposite of the current state: BooleanValue true sends "0" and
                        // false sends "1". BooleanValue itself is not changed here.
                        var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                        if (result.Status == 0)
                        {
                            point.Switching1 = true;
                            m_switchesNumber = false;
                            // 创建25秒超时
                            var cts = new CancellationTokenSource(25000);
                            m_tokenSources.TryAdd(point.Id, cts);
                            // Runs on timeout or when a push handler calls Cancel, possibly off
                            // the main thread, so the UI reset is marshalled.
                            cts.Token.Register(() =>
                            {
                                m_tokenSources.TryRemove(point.Id, out var token);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    point.Switching1 = false;
                                    m_switchesNumber = true;
                                });
                            });
                        }
                        else
                        {
                            // A nonzero status shows the server message and leaves the busy state
                            // unchanged.
                            DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            
        }

        private void More_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // m_protocal is still null if the protocol request has not finished or did not
            // succeed.
            Navigation.PushAsync(new PlantConditionMorePage(m_devImei, m_devName,m_protocal));
        }
    }
}
