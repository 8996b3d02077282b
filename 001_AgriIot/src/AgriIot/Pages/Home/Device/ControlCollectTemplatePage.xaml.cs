/*
 * Lists the devices of one device type, loaded once from the API when the page first appears, with
 * each row pairing two consecutive points. Analog and digital push messages update the matching
 * row's values and clear its pending-switch flag. Tapping a row's switch sends the opposite value
 * for its first point, then marks the row as switching until a push for that point or a 25-second
 * timeout ends it. m_switchCount caps pending switches at four and blocks leaving the page while
 * any remain. m_devices is keyed by device id, m_tokenSources by point id.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlCollectTemplatePage : ContentPage
    {
        #region field

        /// <summary>
        /// 记录本页面是否已经销毁
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// 设备类型id
        /// </summary>
        private readonly int m_typeId;

        /// <summary>
        /// 是否加载数据
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// 设备集合
        /// </summary>
        private readonly ConcurrentDictionary<long, ControlDeviceTypeList> m_devices = new ConcurrentDictionary<long, ControlDeviceTypeList>();

        /// <summary>
        /// 记录当前开关操作数
        /// </summary>
        private int m_switchCount = 0;

        /// <summary>
        /// Pending-switch timers keyed by point id. Cancelling one, by push or by timeout, runs the
        /// callback registered in Switch_Toggled, which removes the entry and decrements
        /// m_switchCount.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        #endregion field

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="deviceTypeId"></param>
        /// <param name="name"></param>
        public ControlCollectTemplatePage(string name, int deviceTypeId)
        {
            // Must run before lblTitle is used, since it creates the named controls.
            InitializeComponent();

            this.m_typeId = deviceTypeId;
            this.lblTitle.Text = name;

        }

        #region life step

        /// <summary>
        /// 页面进行加载
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set only after loading and subscribing, so later appearances of this
            // page do not reload or subscribe twice.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Failures are caught inside, so subscriptions are still added and the flag still
                // set, with no retry on a later appearance.
                await this.RequestDeviceTypeData(this.m_typeId);
                //添加通知回调
                AddNotify();
                Interlocked.Exchange(ref m_dataLoad, 1);
            }

        }

        /// <summary>
        /// 添加未来数据通知
        /// </summary>
        private void AddNotify()
        {
            /* 添加模拟量下行消息通知 */
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Row objects are the list's ItemsSource, so their properties are changed on the
                // main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Shares the lock with the back handlers, so a push that runs after m_disposed
                    // is set does nothing.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Pushes for devices not on this page are dropped.
                                if (m_devices.TryGetValue(model.DeviceId, out var device))
                                {
                                    // The point may be the row's first or second point; a point
                                    // matching neither still refreshes UpdateTime and clears
                                    // Switching1.
                                    if (device.PointId == model.PointId)
                                    {
                                        device.Value = model.Value;
                                    }
                                    else if (device.TwoPointId == model.PointId)
                                    {
                                        device.Value2 = model.Value;
                                    }

                                    device.UpdateTime = model.Time;
                                    device.Switching1 = false;

                                    // Only first points get timers, so a push for a second point
                                    // finds none; Cancel runs the registered callback on this
                                    // thread.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var cts))
                                    {
                                        cts.Cancel();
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

            /* 添加数字量下行消息通知 */
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_devices.TryGetValue(model.DeviceId, out var device))
                                {

                                    if (device.PointId == model.PointId)
                                    {
                                        // Digital values are stored as text to share the Value
                                        // fields with analog ones.
                                        device.Value = model.Value.ToString();
                                    }
                                    else if (device.TwoPointId == model.PointId)
                                    {
                                        device.Value2 = model.Value.ToString();
                                    }
                                    device.UpdateTime = model.Time;
                                    device.Switching1 = false;

                                    if (m_tokenSources.TryGetValue(model.PointId, out var cts))
                                    {
                                        cts.Cancel();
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
        /// 请求设备数据
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var ret = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // Hidden once the call returns, whatever its status; an exception from the call
                // leaves the indicator running.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                // Status 0 fills the list, -10 shows a network alert, and any other status changes
                // nothing.
                if (ret.Status == 0)
                {
                    if (ret.Result != null)
                    {
                        var iotDevicePoints = ret.Result;
                        //清空设备列表
                        this.m_devices.Clear();

                        // Points are consumed in pairs: index i is the row's first point and i + 1
                        // its second; five points give rows from indexes 0, 2 and 4.
                        for (var i = 0; i < iotDevicePoints.Length; i += 2)
                        {
                            var currentPoint = iotDevicePoints[i];

                            // The image name comes from the type id, so type 7 gives "dt7.png".
                            // OrderNo is set to i so the unordered dictionary can be sorted back
                            // into response order; TryAdd keeps the first row when two pairs share
                            // a device id.
                            var device = new ControlDeviceTypeList
                            {
                                Id = currentPoint.DeviceId,
                                Name = currentPoint.DeviceName,
                                DeviceType = currentPoint.DeviceType,
                                ComCode = currentPoint.DeviceCode,
                                SignalType = currentPoint.SignalType,
                                DevImage = "dt" + currentPoint.DeviceTypeId.ToString() + ".png",
                                TypeId = currentPoint.DeviceTypeId,
                                Value = currentPoint.Value,
                                Status = currentPoint.DeviceStatus,
                                Unit = currentPoint.Unit,
                                PointId = currentPoint.Id,
                                PointName = currentPoint.Name,
                                UpdateTime = currentPoint.UpdateTime,
                                Power = currentPoint.DevicePower,
                                Signal = currentPoint.DeviceSignal
                            };

                            // With an odd count the last row has no second point.
                            if (i + 1 < iotDevicePoints.Length)
                            {
                                var insPoint = iotDevicePoints[i + 1];
                                device.TwoPointId = insPoint.Id;
                                device.PointName2 = insPoint.Name;
                                device.Unit2 = insPoint.Unit;
                                device.Value2 = insPoint.Value;
                            }
                            //添加排序序号
                            device.OrderNo = i;
                            //追加到集合
                            this.m_devices.TryAdd(device.Id, device);
                        }
                        //绑定列表
                        this.lvwPoints.ItemsSource = this.m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
                else if (ret.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                // Any exception while loading or binding ends in this one alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #endregion life step

        #region event 

        /// <summary>
        /// Back 按钮点击事件
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Same lock as the push handlers, so m_disposed changes and message handling do not
            // interleave.
            lock (this)
            {
                // Leaving is refused while any switch is pending, so its timeout callback still
                // finds the page's state.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    // m_disposed is set after navigation starts, so pushes already queued are
                    // ignored by the handlers' check.
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 重写手机Back按钮点击事件
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }

                if (!m_disposed)
                {
                    // Returning true swallows the hardware back press; the base call lets
                    // navigation go ahead.
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }

                // A press after the page is marked disposed is consumed.
                return true;
            }
        }

        /// <summary>
        /// 列表项选择变更事件
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Status 0 counts as online for the detail page.
            if (e.SelectedItem is ControlDeviceTypeList device)
            {
                var isOnline = false;

                if (device.Status == 0)
                {
                    isOnline = true;
                }

                Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, isOnline));
            }

            //取消选中状态
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// 控制操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users with Level above 3 may not switch devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // The count rises only after a successful request, so it reflects switches already
            // acknowledged by the API.
            if (m_switchCount < 4)
            {
                // The tapped layout's BindingContext is the row object.
                if (sender is AbsoluteLayout tapGestureRecognizer)
                {
                    var mSourceRenderer = tapGestureRecognizer.BindingContext;
                    if (mSourceRenderer is ControlDeviceTypeList device)
                    {
                        if (device.IsOnline)
                        {
                            // Switching1 stays true until a push for the device or the timeout
                            // clears it.
                            if (device.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            // Sends the opposite of the current state: "0" when on, "1" when off.
                            // A non-zero status leaves nothing pending and shows no message.
                            var ret = await ApiClient.GetInstance().SetPointValueAsync(device.PointId, device.BooleanValue ? "0" : "1");
                            if (ret.Status == 0)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                device.Switching1 = true;
                                // Cancels itself after 25000 ms if no push arrives first.
                                var cts = new CancellationTokenSource(25000);
                                // Keyed by point id so a push for this point finds and cancels it.
                                m_tokenSources.TryAdd(device.PointId, cts);
                                // Runs once, from a push or from the timer thread; the decrement
                                // balances the increment above, and the flag reset is sent to the
                                // main thread because this may run off it.
                                cts.Token.Register(() =>
                                {
                                    m_tokenSources.TryRemove(device.PointId, out _);
                                    Interlocked.Decrement(ref m_switchCount);
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => device.Switching1 = false);
                                });
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
            else
            {
                // Shown when four switches are already pending.
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        #endregion event
    }
}
