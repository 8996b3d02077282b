/*
 * Shows the lights of one device type, two switchable points per row, and keeps them in step with
 * pushed point values. On first appearance it loads the points once, pairs consecutive points into
 * one row per device, and subscribes to "Digital" messages that update row values in place. A
 * switch tap sends a set-point request and, once accepted, marks that light as switching and
 * starts a 25-second cancellation source keyed by point id. A matching push cancels the source
 * early, and the source's callback clears the switching flag and releases one slot of the
 * pending-operation counter. The counter caps pending operations at three and blocks leaving the
 * page while any are pending.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoControlLightPage : ContentPage
    {
        /// <summary>
        /// Set once, under lock(this), when the page is left. The push handler checks it so it
        /// stops touching rows, and both back handlers check it so unsubscribing happens only once.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Rows keyed by device id, each holding up to two points. Filled by RequestDeviceTypeData
        /// and read by the push handler.
        /// </summary>
        private readonly ConcurrentDictionary<long, TwoKZDeviceTypeList> m_dictionary =
            new ConcurrentDictionary<long, TwoKZDeviceTypeList>();

        /// <summary>
        /// Pending switch operations keyed by point id. An entry lives from an accepted set request
        /// until its source is cancelled, either by a matching push or by the timeout.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources =
            new ConcurrentDictionary<long, CancellationTokenSource>();

        private readonly int m_typeId;

        /// <summary>
        /// Stays 0 until the first load and subscription finish, then 1, so a later OnAppearing
        /// (for example after returning from DeviceInfoPage) neither reloads nor subscribes again.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of pending switch operations. It is raised after an accepted set request and
        /// lowered in the token callback. The toggle handlers allow a new operation only while it
        /// is below 3.
        /// </summary>
        private int m_switchCount;

        public TwoControlLightPage(string name, int typeId)
        {
            InitializeComponent();

            lblTitle.Text = name;
            m_typeId = typeId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                AddNotify();

                Volatile.Write(ref m_dataLoad, 1);
            }
        }
        
        private void AddNotify()
        {
            // The handler is registered on this page for message "Digital" with sender type
            // LoginPage. It moves the work to the main thread because it changes bound row
            // properties.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Shares the lock with the back handlers, so a push cannot update rows while
                    // the page is being marked disposed.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Pushes for devices not on this page are ignored. The point id
                                // picks the light: with PointId 11 and PointIdTwo 12, a push for
                                // point 12 with value 1 sets Value2 to "1" and Switching2 to
                                // false.
                                if (m_dictionary.TryGetValue(model.DeviceId, out var device))
                                {
                                    if (device.PointId == model.PointId)
                                    {
                                        device.Value = model.Value.ToString();
                                        device.UpdateTime = model.Time;

                                        device.Switching1 = false;
                                    }
                                    else if (device.PointIdTwo == model.PointId)
                                    {
                                        device.Value2 = model.Value.ToString();
                                        device.TwoUpdateTime = model.Time;

                                        device.Switching2 = false;
                                    }

                                    // Cancelling runs the callback registered in the toggle
                                    // handler. That callback removes this entry and lowers
                                    // m_switchCount, ending the wait before 25 seconds. A point
                                    // with no pending source is left alone.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var point))
                                    {
                                        point.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception in the update is turned into a short network alert
                                // instead of escaping the main-thread callback.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 数据操作
        /// </summary>
        /// <param name="typeId"></param>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await Api.ApiClient.GetInstance().GetDevicePoints(typeId);

                // The indicator is hidden once a response arrives, whatever its status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                // Only status 0 with a non-null result replaces the rows; otherwise the current
                // list stays shown.
                if (result.Status == 0 && result.Result != null)
                {
                    var list = result.Result;

                    m_dictionary.Clear();
                    // Points are taken two at a time. The even index gives the first light and the
                    // following index the second. With 5 points, rows are built from indexes 0–1,
                    // 2–3 and 4, and the last row has only a first point.
                    for (int i = 0; i < list.Length; i+=2)
                    {
                        var item = list[i];

                        var device = new TwoKZDeviceTypeList
                        {
                            Id = item.DeviceId,
                            Name = item.DeviceName,
                            DeviceType = item.DeviceType,
                            ComCode = item.DeviceCode,
                            SignalType = item.SignalType,
                            TypeId = item.DeviceTypeId,
                            Value = item.Value,
                            Status = item.DeviceStatus,
                            Unit = item.Unit,
                            PointId = item.Id,
                            PointName = item.Name,
                            UpdateTime = item.UpdateTime,
                            Power = item.DevicePower,
                            Signal = item.DeviceSignal,
                        };

                        // A trailing unpaired point gets no second point and no light images.
                        if (i + 1 < list.Length)
                        {
                            var itemTwo = list[i + 1];

                            device.PointName2 = itemTwo.Name;
                            device.PointIdTwo = itemTwo.Id;
                            device.TwoUpdateTime = itemTwo.UpdateTime;
                            device.Unit2 = itemTwo.Unit;
                            device.Value2 = itemTwo.Value;

                            // The image follows the string value: "0" gives off, and anything
                            // else, null included, gives on.
                            if (device.Value == "0")
                            {
                                device.Light1Img = "icon_off.png";
                            }
                            else
                            {
                                device.Light1Img = "icon_on.png";
                            }
                            if (device.Value2 == "0")
                            {
                                device.Light2Img = "icon_off.png";
                            }
                            else
                            {
                                device.Light2Img = "icon_on.png";
                            }
                        }

                        // OrderNo keeps list order (0, 2, 4, ...) even though the dictionary
                        // itself is unordered.
                        device.OrderNo = i;
                        // If two pairs share a device id, TryAdd keeps the first row and drops the
                        // later one.
                        m_dictionary.TryAdd(device.Id, device);
                    }

                    // The list is a snapshot. Later pushes change the row objects in place rather
                    // than the list.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Leaving is refused while any switch operation is pending. The disposed flag makes
        /// repeated taps unsubscribe and pop only once.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press: while operations are pending, and after
        /// the page is already marked disposed.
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
                    m_disposed = true;

                    return base.OnBackButtonPressed();
                }

                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is TwoKZDeviceTypeList point)
            {
                var online = false;
                // Status 0 is treated as online for the detail page.
                if (point.Status == 0) online = true;

                Navigation.PushAsync(new DeviceInfoPage(point.Name, point.Id, point.TypeId, online));
            }

            // Clearing the selection lets the same row be tapped again. The resulting null
            // selection event fails the type check and does nothing.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Checks run in order: user level at most 3, fewer than three pending operations, row
        /// online, and first light not already switching. The request sends the opposite of the
        /// current state, so BooleanValue true sends "0".
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Api.ApiClient.GetInstance().Level <= 3)
            {
                if (m_switchCount < 3)
                {
                    if (sender is AbsoluteLayout layout)
                    {
                        var content = layout.BindingContext;

                        if (content is TwoKZDeviceTypeList point)
                        {
                            if (point.IsOnline)
                            {
                                if (point.Switching1)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                }
                                else
                                {
                                    var pointResult = await Api.ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                                    
                                    // The counter and switching flag change only after the server
                                    // accepts the request, so a rejected request uses no slot.
                                    if (pointResult.Status == 0)
                                    {
                                        Interlocked.Increment(ref m_switchCount);
                                        point.Switching1 = true;

                                        // Times out after 25 seconds if no matching push arrives
                                        // to cancel it sooner.
                                        var source = new CancellationTokenSource(25000);
                                        
                                        m_tokenSources.TryAdd(point.PointId, source);

                                        // Runs once on cancellation, by push or timeout, possibly
                                        // off the main thread. This is why the counter uses
                                        // Interlocked and the flag reset is marshalled to the main
                                        // thread.
                                        source.Token.Register(() =>
                                        {
                                            m_tokenSources.TryRemove(point.PointId, out _);

                                            Interlocked.Decrement(ref m_switchCount);
                                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                                        });
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert(pointResult.Msg);
                                    }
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
            else
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
            }
        }

        /// <summary>
        /// Mirrors Switch_Toggled for the second light, using PointIdTwo, BooleanValueTwo and
        /// Switching2. It shares the same counter and token-source dictionary, so both lights
        /// together count toward the limit of three.
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (Api.ApiClient.GetInstance().Level <= 3)
            {
                if (m_switchCount < 3)
                {
                    if (sender is AbsoluteLayout layout)
                    {
                        var content = layout.BindingContext;

                        if (content is TwoKZDeviceTypeList point)
                        {
                            if (point.IsOnline)
                            {
                                if (point.Switching2)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                }
                                else
                                {
                                    var pointResult = await Api.ApiClient.GetInstance().SetPointValueAsync(point.PointIdTwo, point.BooleanValueTwo ? "0" : "1");

                                    if (pointResult.Status == 0)
                                    {
                                        Interlocked.Increment(ref m_switchCount);
                                        point.Switching2 = true;

                                        var source = new CancellationTokenSource(25000);

                                        m_tokenSources.TryAdd(point.PointIdTwo, source);

                                        source.Token.Register(() =>
                                        {
                                            m_tokenSources.TryRemove(point.PointIdTwo, out _);

                                            Interlocked.Decrement(ref m_switchCount);
                                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching2 = false);
                                        });
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert(pointResult.Msg);
                                    }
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
            else
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
            }
        }
    }
}
