/*
 * Lists the devices of one device type, each row carrying two controllable points, and lets the
 * user flip either point through the API. The first appearance subscribes to "Digital" push
 * messages and loads the type's points once, grouping them six at a time into ThreeDeviceTypeList
 * rows keyed by device id and bound to the list. A successful flip marks the row busy, counts it
 * in m_switchCount and stores a 90-second CancellationTokenSource under the point id. A matching
 * push, or the timeout, cancels that source, and its callback clears the busy marks. While any
 * operation is pending, leaving is refused; leaving sets m_disposed so later pushes and callbacks
 * do nothing.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages;
using AgriIot.Pages.Home.Device;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 两路正转反转（调速）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoWayControlTemplatePage : ContentPage
    {
        /// <summary>
        /// 析构标记
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 参数结构
        /// </summary>
        private readonly int m_typeId;

        /// <summary>
        /// 加载标记
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 点击次数
        /// </summary>
        private int m_switchCount;

        /// <summary>
        /// 字典
        /// </summary>
        private readonly Dictionary<long, ThreeDeviceTypeList> m_dictionary = new Dictionary<long, ThreeDeviceTypeList>();

        /// <summary>
        /// token 将释放资源
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        /// <summary>
        /// 生成器
        /// </summary>
        /// <param name="name">页面名称</param>
        /// <param name="typeId">类型</param>
        public TwoWayControlTemplatePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        /// <summary>
        /// 页面显示
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after the request finishes, and RequestDeviceTypeData catches
            // its own exceptions, so a failed load still counts as loaded and is not retried on
            // later appearances.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Subscribing before the request lets pushes be handled during loading, but they
                // only touch devices already present in m_dictionary.
                AddNotify();
                await RequestDeviceTypeData(m_typeId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 登记消息
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                // Marshalled to the main thread because it changes bound row properties and shares
                // m_dictionary and the lock with the UI handlers.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // After the page has been left, pushes are ignored.
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            if (m_dictionary.TryGetValue(model.DeviceId, out var device))
                            {
                                // A row holds two point ids; the push updates whichever one
                                // matches, and a point id matching neither leaves the row
                                // unchanged.
                                if (device.PointId == model.PointId)
                                {
                                    device.Value = model.Value.ToString();
                                    device.UpdateTime = model.Time;
                                }
                                else if (device.TwoPointId == model.PointId)
                                {
                                    device.Value2 = model.Value.ToString();
                                    device.TwoUpdateTime = model.Time;
                                }
                                // Cancelling the pending source runs the callback registered in
                                // Switch_Toggled or SwitchTwo_Toggled, ending the busy state as
                                // soon as the device reports a value instead of waiting out the
                                // 90-second timeout; this only happens when the device id is in
                                // m_dictionary.
                                if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                {
                                    tokenSource.Cancel();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 查询设备类型
        /// </summary>
        /// <param name="typeId">设备类型</param>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                ArrayResult<IotDevicePoint> arrayResult = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden once the call returns, whatever its status; if the call
                // throws, the catch runs first and these lines are skipped.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // On a non-zero status or null result the list keeps whatever it showed before.
                if (arrayResult.Status == 0 && arrayResult.Result != null)
                {
                    IotDevicePoint[] array = arrayResult.Result;
                    m_dictionary.Clear();
                    int i;
                    // Each device spans six consecutive points: index i + 2 fills the first
                    // controlled point and i + 5 the second. For 12 points the rows use indices 2
                    // and 5, then 8 and 11. The length must keep i + 2 in range on every step;
                    // with 8 points the second step reads index 8 and throws, the catch shows the
                    // alert, and the list is never rebound.
                    for (i = 0; i < array.Length; i += 6)
                    {
                        ThreeDeviceTypeList threeDeviceTypeList = new ThreeDeviceTypeList();
                        IotDevicePoint iotDevicePoint = array[i + 2];
                        threeDeviceTypeList.Id = iotDevicePoint.DeviceId;
                        threeDeviceTypeList.Name = iotDevicePoint.DeviceName;
                        threeDeviceTypeList.DeviceType = iotDevicePoint.DeviceType;
                        threeDeviceTypeList.ComCode = iotDevicePoint.DeviceCode;
                        threeDeviceTypeList.SignalType = iotDevicePoint.SignalType;
                        // Image file name is built from the device type id, for example type 7
                        // gives dt7.png.
                        threeDeviceTypeList.DevImage = "dt" + iotDevicePoint.DeviceTypeId + ".png";
                        threeDeviceTypeList.TypeId = iotDevicePoint.DeviceTypeId;
                        threeDeviceTypeList.Value = iotDevicePoint.Value;
                        threeDeviceTypeList.Status = iotDevicePoint.DeviceStatus;
                        threeDeviceTypeList.Unit = iotDevicePoint.Unit;
                        threeDeviceTypeList.PointId = iotDevicePoint.Id;
                        threeDeviceTypeList.PointName = iotDevicePoint.Name;
                        threeDeviceTypeList.UpdateTime = iotDevicePoint.UpdateTime;
                        threeDeviceTypeList.Power = iotDevicePoint.DevicePower;
                        threeDeviceTypeList.Signal = iotDevicePoint.DeviceSignal;
                        // IsSwitch true marks the row idle, so toggles on it are accepted.
                        threeDeviceTypeList.IsSwitch = true; 
                        // If the sixth point of the group is missing, the row keeps default values
                        // for every second-point field, including TwoPointId.
                        if (i + 5 < array.Length)
                        {
                            var iotDevicePoint2 = array[i + 5];
                            threeDeviceTypeList.PointName2 = "2路90度";
                            threeDeviceTypeList.Unit2 = iotDevicePoint2.Unit;
                            threeDeviceTypeList.TwoPointId = iotDevicePoint2.Id;
                            threeDeviceTypeList.Value2 = iotDevicePoint2.Value;
                            threeDeviceTypeList.TwoUpdateTime = iotDevicePoint2.UpdateTime;
                        }
                        // OrderNo takes the array index (0, 6, 12 and so on), so the sort below
                        // keeps the server's order independent of dictionary enumeration.
                        threeDeviceTypeList.OrderNo = i;
                        // Add throws on a repeated device id, which lands in the catch like any
                        // other failure.
                        m_dictionary.Add(threeDeviceTypeList.Id, threeDeviceTypeList);
                    }
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy((ThreeDeviceTypeList item) => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while any operation counted in m_switchCount is still
                // pending.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                // This check makes a repeated tap after the page was popped do nothing.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    // m_disposed is what makes the push handler and the token callbacks skip their
                    // work once the page is gone.
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 返回锁定
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    // 拦截返回 () --> return true
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // Returning true tells Xamarin.Forms the back press is handled, so the page
                    // stays.
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    // The base call performs the normal back navigation.
                    return base.OnBackButtonPressed();
                }
                // Once the page is already marked disposed, further presses are swallowed.
                return true;
            }
        }

        /// <summary>
        /// 设备分析
        /// </summary>
        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with null, which this pattern
            // check skips.
            if (e.SelectedItem is ThreeDeviceTypeList device)
            {
                Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, device.IsOnline));
            }
            // 取消选择状态
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// 单向位置操作
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // A level above 3 denies control of the device.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // At most four operations may be pending across all rows; the counter rises only after
            // a successful API call and falls in the token callback.
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout layout && layout.BindingContext is ThreeDeviceTypeList point)
            {
                // IsSwitch false means a point on this row is busy, so the whole row rejects
                // toggles, not only the first point.
                if (point.IsSwitch)
                {
                    if (point.IsOnline)
                    {
                        if (point.Switching1)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                            return;
                        }
                        // Sends the opposite of the current state: "0" when BooleanValue is true,
                        // "1" otherwise.
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (result.Status == 0)
                        {
                            // Busy marks are set only after the server accepted the value.
                            Interlocked.Increment(ref m_switchCount);
                            point.IsSwitch = false;
                            point.Switching1 = true;
                            // The source cancels itself after 90000 ms (90 s) if no push for this
                            // point arrives first.
                            CancellationTokenSource tokenSource = new CancellationTokenSource(90000);
                            m_tokenSources.TryAdd(point.PointId, tokenSource);
                            // The callback runs on either kind of cancellation and undoes the busy
                            // marks; it posts to the main thread because a timeout cancellation
                            // fires off the UI thread.
                            tokenSource.Token.Register(() =>
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    lock (this)
                                    {
                                        // Once the page has been left, the rows and the counter
                                        // are no longer touched.
                                        if (!m_disposed)
                                        {
                                            m_tokenSources.TryRemove(point.PointId, out _);
                                            Interlocked.Decrement(ref m_switchCount);
                                            point.IsSwitch = true;
                                            point.Switching1 = false;
                                        }
                                    }
                                });
                            });
                        }
                        else
                        {
                            // On a non-zero status the row is not marked busy and the server's
                            // message is shown.
                            DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                }
            }
        }

        /// <summary>
        /// 双向位置操作
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout layout && layout.BindingContext is ThreeDeviceTypeList point)
            {
                // Uses the same row-level IsSwitch flag as the first point, so a pending
                // first-point operation also blocks this one.
                if (point.IsSwitch)
                {
                    if (point.IsOnline)
                    {
                        if (point.Switching2)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                            return;
                        }
                        // Same flow as Switch_Toggled, but it targets TwoPointId with
                        // BooleanValueTwo and marks Switching2.
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(point.TwoPointId, point.BooleanValueTwo ? "0" : "1");
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.IsSwitch = false;
                            point.Switching2 = true;
                            CancellationTokenSource tokenSource = new CancellationTokenSource(90000);
                            // Keyed by the second point id so the push handler can cancel it when
                            // that point reports.
                            m_tokenSources.TryAdd(point.TwoPointId, tokenSource);
                            tokenSource.Token.Register(() =>
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    lock (this)
                                    {
                                        if (!m_disposed)
                                        {
                                            // Removing the entry lets a later toggle of this point
                                            // register a new source under the same key.
                                            m_tokenSources.TryRemove(point.TwoPointId, out _);
                                            Interlocked.Decrement(ref m_switchCount);
                                            point.IsSwitch = true;
                                            point.Switching2 = false;
                                        }
                                    }
                                });
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
                else
                {
                    // This alert names the device, unlike the matching branch in Switch_Toggled.
                    DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                }
            }
        }
    }
}
