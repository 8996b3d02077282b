/*
 * Shows the points of one device type, loaded once from the API, and keeps their values current
 * from "Digital" messages that LoginPage publishes through MessagingCenter. Toggling a switch
 * sends a value change, marks the point as switching and starts a ten-second token. That token is
 * cancelled on timeout or when a matching push arrives, and its callback clears the mark and frees
 * a pending slot. Leaving the page is refused while any switch is pending; otherwise the page
 * unsubscribes and sets m_disposed so that late pushes are ignored.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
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
    public partial class DeviceTypePage : ContentPage
    {
        /// <summary>
        /// Set once when the page is left; the push handler reads it under lock(this) and stops
        /// touching the models after that.
        /// </summary>
        private bool m_disposed = false;
        private readonly int m_typeId;
        /// <summary>
        /// Keyed by device id, so a second point with the same DeviceId is dropped by TryAdd and
        /// each device keeps only its first point.
        /// </summary>
        private readonly ConcurrentDictionary<long, DeviceTypeModel> m_dictionary = new ConcurrentDictionary<long, DeviceTypeModel>();
        /// <summary>
        /// Keyed by point id; holds the timeout token of each pending switch until its cancel
        /// callback removes it.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Stays 0 until the first load and subscription finish, so coming back from a child page
        /// does not reload or subscribe again.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Number of pending switch operations; raised after a successful set and lowered in the
        /// token callback.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// 设备类型页面
        /// </summary>
        /// <param name="name">设备名称</param>
        /// <param name="typeId">设备类型ID</param>
        public DeviceTypePage(string name, int typeId)
        {
            InitializeComponent();
            this.lblTitle.Text = name;
            m_typeId = typeId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribing after the load means pushes find their entries already in
                // m_dictionary.
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                // Model properties are bound to the list, so updates run on the UI thread, and the
                // lock orders them against the back handlers that set m_disposed.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Both ids must match, because the dictionary keeps one point per
                                // device and a push for another point of that device has no entry.
                                if (m_dictionary.TryGetValue(model.DeviceId, out DeviceTypeModel value) && value.PointId == model.PointId)
                                {
                                    value.Value = model.Value.ToString();
                                    value.UpdateTime = model.Time;
                                    value.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                    {
                                        // Cancelling runs the callback registered in
                                        // Switch_Toggled, which removes this token, decrements
                                        // m_switchCount and clears Switching1.
                                        tokenSource.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }

                    }
                });
            });
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The busy indicator is hidden whether the request succeeded or not.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0 && result.Result != null)
                {
                    var devices = result.Result;
                    if (devices != null)
                    {
                        m_dictionary.Clear();
                        // OrderNo records the API order, because the dictionary's Values come back
                        // in no set order; the list is sorted by it again below.
                        int orderNo = 1;
                        foreach (var point in devices)
                        {
                            var device = new DeviceTypeModel()
                            {
                                Id = point.DeviceId,
                                Name = point.DeviceName,
                                DeviceType = point.DeviceType,
                                ComCode = point.DeviceCode,
                                SignalType = point.SignalType,
                                RwMode = point.RwMode,
                                TypeId = point.DeviceTypeId,
                                Value = point.Value,
                                Status = point.DeviceStatus,
                                Unit = point.Unit,
                                PointId = point.Id,
                                PointName = point.Name,
                                UpdateTime = point.UpdateTime,
                                Power = point.DevicePower,
                                Signal = point.DeviceSignal
                            };
                            device.OrderNo = orderNo++;
                            m_dictionary.TryAdd(device.Id, device);
                        }

                        this.lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is blocked while a switch waits for its push or timeout, so that
                // callback does not fire on a page that is gone.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    // PopAsync is not awaited; m_disposed is set right after starting it.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }

        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays.
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                // Already left once, so a repeated press is swallowed.
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceTypeModel model)
            {
                Navigation.PushAsync(new HistoricalDataPage(model.PointId, model.Name, model.Unit));
            }
            // Clearing the selection lets the same row be tapped again; this raises the event once
            // more with null, which the type check skips.
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not switch devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // No new switch starts once four are pending.
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout alu)
            {
                var context = alu.BindingContext;
                if (context is DeviceTypeModel device)
                {
                    if (device.IsOnline)
                    {
                        if (device.Switching1) //正在操作设备
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the opposite of the current state, e.g. BooleanValue true sends
                        // "0"; a non-zero Status shows the network error instead.
                        if ((await ApiClient.GetInstance().SetPointValueAsync(device.PointId, device.BooleanValue ? "0" : "1")).Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            device.Switching1 = true;
                            // The source cancels itself after 10000 ms, which ends the wait if no
                            // matching push arrives.
                            CancellationTokenSource tokenSource = new CancellationTokenSource(10000);
                            m_tokenSources.TryAdd(device.PointId, tokenSource);
                            // The callback can run on a timer thread on timeout or inside the push
                            // handler, so the model change is sent to the main thread.
                            tokenSource.Token.Register(() =>
                            {
                                m_tokenSources.TryRemove(device.PointId, out CancellationTokenSource tmp);
                                Interlocked.Decrement(ref m_switchCount);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    device.Switching1 = false;
                                });
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("网络错误");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
        }

        private void Swichground_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout sl)
            {
                if (sl.BindingContext is DeviceTypeModel device)
                {
                    if (device.TypeId == 33)
                    {
                        // 跳转到六合一温湿度主页面
                        Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    }
                    else
                    {
                        // Status 0 is passed to the detail page as online; any other status counts
                        // as offline.
                        bool onLine = false;
                        if (device.Status == 0)
                        {
                            onLine = true;
                        }
                        Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, onLine));
                    }
                }
            }
        }
    }
}
