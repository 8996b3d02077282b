/*
 * Shows the devices of one device type as a list, where each row joins up to three consecutive
 * points returned by the points API, and keeps the rows current from pushed digital and analog
 * messages. Loading and subscribing happen on the first appearance only, and rows are kept in a
 * dictionary keyed by device id so each push can find its row. Toggling a switch writes the
 * opposite value to the point and holds the row in a switching state until a digital push naming
 * that point arrives or 25 seconds pass. Toggles are refused once four writes are pending, and
 * leaving is refused while any is. Leaving unsubscribes and sets a flag that makes later push
 * handlers do nothing.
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
using CornerRadius = Xamarin.Forms.CornerRadius;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZBFTmplatePage : ContentPage
    {
        /// <summary>
        /// Rows keyed by the device id of each group's first point. If a device id appears in more
        /// than one group, only its first row is kept, because TryAdd ignores duplicate keys.
        /// </summary>
        private readonly ConcurrentDictionary<long, ZDFDeviceTypeList> m_dictionary = new ConcurrentDictionary<long, ZDFDeviceTypeList>();
        /// <summary>
        /// One timeout source per point with a pending write. While a point has an entry here, a
        /// digital push for that point can end the wait early.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Set when the page is left. Push handlers read it under the same lock, so updates that
        /// arrive after leaving are dropped.
        /// </summary>
        private bool m_disposed = false;
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until the first load and subscription finish, then becomes 1, so later
        /// appearances skip both. CompareExchange(ref m_dataLoad, 0, 0) only reads the current
        /// value.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Number of switch writes awaiting confirmation. It is incremented before the request and
        /// decremented either when the request fails or in the timeout callback.
        /// </summary>
        private int m_switchCount = 0;


        public ZBFTmplatePage(string name, int typeId)
        {
            InitializeComponent();
            this.lblTitle.Text = name;
            m_typeId = typeId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                // RequestDeviceTypeData catches its own exceptions, so the flag below is still set
                // after a failed load, and the load is not retried on later appearances.
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }
        private void AddNotify()
        {
            // A digital push updates the row's first point and clears its switching state, then
            // cancels any pending timeout for the pushed point.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                // Runs on the main thread because it changes bound row properties. The lock and
                // the m_disposed check drop pushes that arrive after the page is left.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {                    
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out ZDFDeviceTypeList item))
                                {
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = model.Value.ToString();
                                        item.UpdateTime = model.Time;
                                        item.Switching1 = false;
                                    }
                                    // Cancel runs the callback registered in Switch_Toggled on
                                    // this thread. That callback removes this source, decrements
                                    // m_switchCount and queues another Switching1 reset. The
                                    // cancel happens whenever the device's row exists, even if the
                                    // pushed point is not the row's first point.
                                    if(m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cts))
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
            // An analog push fills the second or third point of the device's row, and a point id
            // that matches neither is ignored. Either match stamps TwoUpdateTime.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out ZDFDeviceTypeList item))
                                {
                                    if (item.PointIdTwo == model.PointId)
                                    {
                                        item.Value2 = Convert.ToString(model.Value);
                                        item.TwoUpdateTime = model.Time;
                                    }
                                    else if (item.PointIdThree == model.PointId)
                                    {
                                        item.Value3 = Convert.ToString(model.Value);
                                        item.TwoUpdateTime = model.Time;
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
        /// Fetches all points of the type and groups consecutive points three at a time into one
        /// row. The first point of each group supplies the device fields and the row key. Example:
        /// 7 points give rows at i = 0, 3 and 6 with OrderNo 0, 3 and 6, and the last row has only
        /// its first point set.
        /// </summary>
        private async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);
                // The spinner is hidden once the call returns, whether or not the result is
                // usable. If the call throws, this is skipped and the spinner keeps running.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // Only status 0 with a non-null result replaces the rows. Any other status leaves
                // the list as it was.
                if (result.Status == 0 && result.Result != null)
                {
                    var data = result.Result;
                    m_dictionary.Clear();

                    for (int i = 0; i < data.Length; i += 3)
                    {
                        var point1 = data[i];
                        var item = new ZDFDeviceTypeList
                        {
                            Id = point1.DeviceId,
                            Name = point1.DeviceName,
                            DeviceType = point1.DeviceType,
                            ComCode = point1.DeviceCode,
                            SignalType = point1.SignalType,
                            TypeId = point1.DeviceTypeId,
                            Value = point1.Value,
                            Status = point1.DeviceStatus,
                            Unit = point1.Unit,
                            PointId = point1.Id,
                            PointName = point1.Name,
                            UpdateTime = point1.UpdateTime,
                            Power = point1.DevicePower,
                            Signal = point1.DeviceSignal
                        };
                        if (i + 1 < data.Length)
                        {
                            var point2 = data[i + 1];
                            item.PointName2 = point2.Name;
                            item.PointIdTwo = point2.Id;
                            item.TwoUpdateTime = point2.UpdateTime;
                            item.Unit2 = point2.Unit;
                            item.Value2 = point2.Value;
                        }
                        if (i + 2 < data.Length)
                        {
                            var point3 = data[i + 2];
                            item.PointName3 = point3.Name;
                            item.PointIdThree = point3.Id;
                            item.Unit3 = point3.Unit;
                            item.Value3 = point3.Value;
                        }
                        item.OrderNo = i;
                        this.m_dictionary.TryAdd(item.Id, item);
                    }
                    // Dictionary order is not defined, so rows are sorted by OrderNo to restore
                    // the API order.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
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
                // Leaving is refused while any switch write is still counted, whether it was sent
                // by the button or the hardware back key.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    // PopAsync is not awaited. m_disposed is set right after it, inside the lock,
                    // so push handlers that run later skip their updates.
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true keeps the page open. The base result is returned only on the first exit,
        /// after the same unsubscribe and flag steps as the back button.
        /// </summary>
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
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");

                    m_disposed = true;

                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var point = e.SelectedItem as ZDFDeviceTypeList;
            if (point != null)
            {
                bool isOnline = false;
                // Status 0 is treated as online.
                if (point.Status == 0)
                {
                    isOnline = true;
                }
                Navigation.PushAsync(new DeviceInfoPage(point.Name, point.Id, point.TypeId, isOnline));
            }
            // Clearing the selection lets the same row be tapped again. The event this raises
            // carries a null item, which the null check above ignores.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Checks run in this order: user level (above 3 is refused), the pending-write limit, the
        /// sender and binding context types, the online state, and whether the row is already
        /// switching.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount < 4)
            {
                var absoluteLayout = sender as AbsoluteLayout;
                if (absoluteLayout != null)
                {
                    var obj = absoluteLayout.BindingContext;
                    var point = obj as ThreeDeviceTypeList;
                    if (point != null)
                    {
                        if (point.IsOnline)
                        {
                            if (point.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            // The count and the switching state are set before the await, so a
                            // second tap on this row is refused while the request is in flight.
                            Interlocked.Increment(ref m_switchCount);
                            point.Switching1 = true;
                            // Writes the opposite of the current value: BooleanValue true sends
                            // "0", and false sends "1".
                            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                            if (result.Status == 0)
                            {
                                point.Switching1 = true;
                                // The source cancels itself after 25000 ms unless a digital push
                                // for this point cancels it first. Either way the registered
                                // callback ends the pending state. The timer-driven callback can
                                // run off the main thread, so the Switching1 reset is sent to the
                                // main thread.
                                CancellationTokenSource cts = new CancellationTokenSource(25000);
                                m_tokenSources.TryAdd(point.PointId, cts);
                                cts.Token.Register(() =>
                                {
                                    m_tokenSources.TryRemove(point.PointId, out _);
                                    Interlocked.Decrement(ref m_switchCount);
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                                });
                            }
                            else
                            {
                                // A refused write is undone at once, because no timeout was
                                // registered to undo it.
                                Interlocked.Decrement(ref m_switchCount);
                                point.Switching1 = false;
                                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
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
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }
    }
}
