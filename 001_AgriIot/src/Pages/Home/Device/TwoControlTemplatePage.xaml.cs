/*
 * Shows a list of devices where each row holds two switchable points, built by pairing consecutive
 * points returned by the API for one device type. On first appearance the page loads the points
 * into a dictionary keyed by device id, then subscribes to "Digital" push messages that write new
 * values into those rows. Toggling a switch sends a set-value request, locks the row and starts a
 * 25-second token whose cancellation, by a matching push or by timeout, unlocks it. The page
 * allows at most four pending operations and refuses to navigate back while any are pending.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages;
using AgriIot.Pages.Home;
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoControlTemplatePage : ContentPage
    {
        /// <summary>
        /// Set once when the page leaves through either back path; the push handler checks it under
        /// the same lock, so messages that are already queued after unsubscribing change nothing.
        /// </summary>
        private bool m_disposed = false;
        private readonly int m_typeId;
        /// <summary>
        /// Keyed by the device id of the first point in each pair; filled by RequestDeviceTypeData
        /// and read by the push handler to find the row a message belongs to.
        /// </summary>
        private readonly ConcurrentDictionary<long, TwoKZDeviceTypeList> m_dictionary = new ConcurrentDictionary<long, TwoKZDeviceTypeList>();
        /// <summary>
        /// Keyed by the point id of a point whose switch request is pending; the push handler
        /// cancels the matching entry when a value for that point arrives.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Stays 0 until the first load finishes, so returning to this page, for example from
        /// DeviceInfoPage, does not reload the data or subscribe a second time.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Count of pending switch operations: raised after a successful set request, lowered in
        /// the token callback, capped at 4 by both toggle handlers and checked by both back
        /// handlers.
        /// </summary>
        private int m_switchCount;

        public TwoControlTemplatePage(string name, int typeId)
        {
            InitializeComponent();

            lblTitle.Text = name;
            m_typeId = typeId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Loading runs before subscribing, so push messages only arrive once the
                // dictionary has rows to update.
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 订阅消息
        /// </summary>
        private void AddNotify()
        {
            // Only messages sent with a LoginPage sender and the "Digital" key reach this handler.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                // The updated point objects are the same ones shown in the list, so the changes
                // are made on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Messages for devices or points not on this page are ignored; a
                                // point id is compared with the first point before the second.
                                if (m_dictionary.TryGetValue(model.DeviceId, out var point))
                                {
                                    if (point.PointId == model.PointId)
                                    {
                                        point.Value = model.Value.ToString();
                                        point.UpdateTime = model.Time;
                                        point.Switching1 = false;
                                    }
                                    else if (point.PointIdTwo == model.PointId)
                                    {
                                        point.Value2 = model.Value.ToString();
                                        point.TwoUpdateTime = model.Time;
                                        point.Switching2 = false;
                                    }

                                    // Cancelling runs the callback registered in the toggle
                                    // handler, which frees the slot in m_switchCount and unlocks
                                    // the row before the 25-second timeout would.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var cts))
                                    {
                                        cts.Cancel();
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

        /// <summary>
        /// 获取DEV数据
        /// </summary>
        /// <param name="typeId">类型ID</param>
        /// <returns>返回一个任务</returns>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var arrayResult = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden whatever status comes back, but a call that throws skips
                // these lines and leaves it running.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (arrayResult.Status == 0 && arrayResult.Result != null)
                {
                    var result = arrayResult.Result;
                    // Rebuilding starts from an empty dictionary so rows from an earlier load do
                    // not remain.
                    m_dictionary.Clear();
                    int i = 0;
                    // Points are consumed two at a time; with 5 points, i=0 pairs 0 and 1, i=2
                    // pairs 2 and 3, and i=4 takes point 4 alone with its second-point fields left
                    // at their defaults.
                    while (i < result.Length)
                    {
                        var point = result[i];
                        var p = new TwoKZDeviceTypeList
                        {
                            Id = point.DeviceId,
                            Name = point.DeviceName,
                            DeviceType = point.DeviceType,
                            ComCode = point.DeviceCode,
                            SignalType = point.SignalType,
                            TypeId = point.DeviceTypeId,
                            Value = point.Value,
                            Status = point.DeviceStatus,
                            Unit = point.Unit,
                            PointId = point.Id,
                            PointName = point.Name,
                            UpdateTime = point.UpdateTime,
                            Power = point.DevicePower,
                            Signal = point.DeviceSignal,
                            IsSwitch = true
                        };

                        if (i + 1 < result.Length)
                        {
                            var p2 = result[i + 1];
                            p.PointName2 = p2.Name;
                            p.PointIdTwo = p2.Id;
                            p.TwoUpdateTime = p2.UpdateTime;
                            p.Unit2 = p2.Unit;
                            p.Value2 = p2.Value;
                        }

                        // OrderNo holds the index of the first point (0, 2, 4, …), which restores
                        // the API order, since the dictionary enumerates its entries in no defined
                        // order.
                        p.OrderNo = i;
                        // If a later pair has a device id already in the dictionary, TryAdd keeps
                        // the first pair and the later one is not shown.
                        m_dictionary.TryAdd(p.Id, p);
                        i += 2;
                    }

                    // The list holds the same objects the push handler changes, so rows and
                    // dictionary entries stay one and the same.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy((item) => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Header back button; it refuses to leave while a switch is pending so no token callback
        /// runs against a closed page, and the disposed flag prevents a second tap from popping
        /// twice.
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
                    // Unsubscribing before popping stops new pushes from updating rows of a page
                    // that is leaving.
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    _ = Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Hardware back button; returning true consumes the press, both while operations are
        /// pending and after the page has already been closed.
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
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped row's device.
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is TwoKZDeviceTypeList point)
            {
                _ = Navigation.PushAsync(new DeviceInfoPage(point.Name, point.Id, point.TypeId, point.IsOnline));
            }

            // Clearing the selection lets the same row be tapped again; the resulting event
            // carries a null item, which fails the type test and does nothing.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Handles the first point's switch; the sender is the layout around the switch, whose
        /// binding context is the row. Checks run in order: user level above 3 is refused, then
        /// four pending operations, then a row already locked, the device being offline, and the
        /// first point already switching.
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
                if (sender is AbsoluteLayout switchAL)
                {
                    var binding = switchAL.BindingContext;
                    if (binding is TwoKZDeviceTypeList point)
                    {
                        if (point.IsSwitch)
                        {
                            if (point.IsOnline)
                            {
                                if (point.Switching1)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                    return;
                                }

                                // Sends the opposite of the current state: a true BooleanValue
                                // sends "0", otherwise "1".
                                var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    Interlocked.Increment(ref m_switchCount);
                                    // IsSwitch is shared by both points of the row, so a pending
                                    // request on either point blocks the other switch too.
                                    point.IsSwitch = false;
                                    point.Switching1 = true;
                                    // Cancels itself after 25000 ms if no push confirms the new
                                    // value; the callback below runs once, whether on timeout or
                                    // on the push handler's Cancel.
                                    var cts = new CancellationTokenSource(25000);
                                    m_tokenSources.TryAdd(point.PointId, cts);
                                    cts.Token.Register(() =>
                                    {
                                        m_tokenSources.TryRemove(point.PointId, out _);
                                        Interlocked.Decrement(ref m_switchCount);
                                        // The callback may run on a timer thread, so the row is
                                        // unlocked on the main thread, while the counter uses
                                        // Interlocked.
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            point.IsSwitch = true;
                                            point.Switching1 = false;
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
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                            return;
                        }
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// Same flow as Switch_Toggled but for the second point, using PointIdTwo, BooleanValueTwo
        /// and Switching2, while sharing the row's IsSwitch lock and the page's limit of four
        /// pending operations.
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout switchAL)
                {
                    var binding = switchAL.BindingContext;
                    if (binding is TwoKZDeviceTypeList point)
                    {
                        if (point.IsSwitch)
                        {
                            if (point.IsOnline)
                            {
                                if (point.Switching2)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                    return;
                                }

                                var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointIdTwo, point.BooleanValueTwo ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    Interlocked.Increment(ref m_switchCount);
                                    point.IsSwitch = false;
                                    point.Switching2 = true;
                                    var cts = new CancellationTokenSource(25000);
                                    // The second point's id keys its own token, so the push
                                    // handler can confirm each point of a row separately.
                                    m_tokenSources.TryAdd(point.PointIdTwo, cts);
                                    cts.Token.Register(() =>
                                    {
                                        m_tokenSources.TryRemove(point.PointIdTwo, out _);
                                        Interlocked.Decrement(ref m_switchCount);
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            point.IsSwitch = true;
                                            point.Switching2 = false;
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
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                            return;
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
