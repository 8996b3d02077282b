/*
 * Lists the devices of one type, with each row built from up to three points returned by the API,
 * and keeps those rows current from "Digital" messages sent through MessagingCenter. The first
 * OnAppearing loads the rows and then subscribes, and later appearances do neither. Toggling a
 * row's switch writes the point, marks the row busy and starts a 25-second cancellation source
 * keyed by point id. A matching push or the timeout cancels that source, and its callback clears
 * the busy flag and lowers the pending count. Leaving the page is refused while that count is
 * above zero; otherwise leaving unsubscribes and sets m_disposed, so later pushes are ignored.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocketDevicePage : ContentPage
    {
        private bool m_disposed;
        /// <summary>
        /// Row items keyed by device id, which is the key the push handler looks up by. If two
        /// groups carry the same device id, TryAdd keeps only the first.
        /// </summary>
        private readonly ConcurrentDictionary<long, ThreeDeviceTypeList> m_dictionary = new ConcurrentDictionary<long, ThreeDeviceTypeList>();
        /// <summary>
        /// One source per point id with a switch write pending. The entry is added after a
        /// successful write and removed by the token callback when a push or the timeout cancels
        /// it.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until the first load and subscription have both finished, so OnAppearing skips
        /// both on every later appearance.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Count of switch writes still waiting for a push or the timeout. It rises after a
        /// successful write and falls in the token callback. Back navigation is blocked while it is
        /// above zero, and new switches are refused once it reaches four.
        /// </summary>
        private int m_switchCount;
        public SocketDevicePage(string name, int typeId)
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
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Each push is moved to the main thread and then takes the same lock as the back
            // handlers. Once m_disposed is set under that lock, no further push touches the rows.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital",
                (sender, model) =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lock (this)
                        {
                            if (m_disposed) return;
                            try
                            {
                                // The pushed point id picks which of the row's three value slots
                                // changes. For example, a row built from points 11, 12 and 13 gets
                                // a push for point 12 in Value2. If none of the three ids match,
                                // only the time and the busy flag are updated.
                                if (m_dictionary.TryGetValue(model.DeviceId, out var device))
                                {
                                    if (device.PointId == model.PointId)
                                    {
                                        device.Value = model.Value.ToString();
                                    }
                                    else if (device.TwoPointId == model.PointId)
                                    {
                                        device.Value2 = model.Value.ToString();
                                    }
                                    else if (device.ThreePointId == model.PointId)
                                    {
                                        device.Value3 = model.Value.ToString();
                                    }
                                    device.UpdateTime = model.Time;
                                    device.Switching1 = false;
                                    // Cancelling runs the callback registered in Switch_Toggled,
                                    // which removes this entry and lowers m_switchCount.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var source))
                                    {
                                        source.Cancel();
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

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // A pending switch keeps the page open, so its token callback still has the page
                // to update.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the press. The base behaviour runs only when nothing is pending
        /// and the page has not already been left.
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
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ThreeDeviceTypeList selected)
            {
                var isEdit = false;
                // Only devices with Status 0 open the detail page in edit mode.
                if (selected.Status == 0) isEdit = true;
                Navigation.PushAsync(new DeviceInfoPage(selected.Name, selected.Id, selected.TypeId, isEdit));
            }
            // Clearing the selection lets a tap on the same row raise ItemSelected again.
            lvwPoints.SelectedItem = null;
        }

        private async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                ArrayResult<IotDevicePoint> result = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        IotDevicePoint[] devices = result.Result;
                        // Clearing first means a reload replaces the rows rather than adding to
                        // them.
                        m_dictionary.Clear();
                        // Points are taken three at a time, and the device fields come from the
                        // first point of each group. With 7 points, rows start at i = 0, 3 and 6,
                        // and the last row fills only its first slot.
                        for (Int32 i = 0; i < devices.Length; i += 3)
                        {
                            IotDevicePoint device = devices[i];
                            var dtl = new ThreeDeviceTypeList
                            {
                                Id = device.DeviceId,
                                Name = device.DeviceName,
                                DeviceType = device.DeviceType,
                                ComCode = device.DeviceCode,
                                SignalType = device.SignalType,
                                DevImage = "dt" + device.DeviceTypeId.ToString() + ".png",
                                TypeId = device.DeviceTypeId,
                                Value = device.Value,
                                Status = device.DeviceStatus,
                                Unit = device.Unit,
                                PointId = device.Id,
                                PointName = device.Name,
                                UpdateTime = device.UpdateTime,
                                Power = device.DevicePower,
                                Signal = device.DeviceSignal
                            };
                            if (i + 1 < devices.Length)
                            {
                                IotDevicePoint device2 = devices[i + 1];
                                dtl.PointName2 = device2.Name;
                                dtl.Unit2 = device2.Unit;
                                dtl.TwoPointId = device2.Id;
                                dtl.Value2 = device2.Value;
                                dtl.TwoUpdateTime = device2.UpdateTime;
                            }
                            if (i + 2 < devices.Length)
                            {
                                IotDevicePoint device3 = devices[i + 2];
                                dtl.PointNames = device3.Name;
                                dtl.ThreePointId = device3.Id;
                                dtl.Unit3 = device3.Unit;
                                dtl.Value3 = device3.Value;
                                dtl.ThreeUpdateTime = device3.UpdateTime;
                            }
                            // The dictionary has no order, so the starting index is stored here
                            // and used to sort the list in the API's order.
                            dtl.OrderNo = i;
                            m_dictionary.TryAdd(dtl.Id, dtl);
                        }
                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose level is above 3 are refused before any other check is made.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The check uses the current count, which only falls when a push or a timeout cancels
            // a token.
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout absolute && absolute.BindingContext is ThreeDeviceTypeList point)
                {
                    if (point.IsOnline)
                    {
                        // Switching1 stays true from a successful write until a push or the
                        // timeout clears it, so the same row cannot be written twice in that
                        // window.
                        if (point.Switching1)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the opposite of the row's current state: "0" when BooleanValue is
                        // true, "1" otherwise. The row's value itself changes only when a push
                        // arrives.
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.Switching1 = true;
                            // The 25000 ms timeout cancels the token if no push for this point
                            // arrives first.
                            var source = new CancellationTokenSource(25000);
                            m_tokenSources.TryAdd(point.PointId, source);
                            // The callback runs on whichever thread cancels the token, either a
                            // timer or the push handler. For that reason the UI flag is set
                            // through the main thread.
                            source.Token.Register(() =>
                            {
                                m_tokenSources.TryRemove(point.PointId, out var token);
                                Interlocked.Decrement(ref m_switchCount);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                            });
                        }
                        else
                        {
                            // A rejected write shows the server's message and leaves the count and
                            // the busy flag unchanged.
                            DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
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
