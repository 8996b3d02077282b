/*
 * Shows a list of devices for one device type, built from the device points the API returns, and
 * lets a user toggle the third point of each row. The list is fetched once on first appearance;
 * after that a "Digital" message subscription keeps the third point's value current. A toggle
 * sends the new value to the API and marks the row pending until a matching pushed message arrives
 * or 90 seconds pass. Either way the row's cancellation source fires one callback that frees the
 * slot and re-enables the row. Leaving the page unsubscribes and sets a flag that stops late
 * messages and callbacks from touching it.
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
    public partial class DiandongFaPage : ContentPage
    {
        /// <summary>
        /// Set once when the user leaves the page; the message handler and timeout callbacks check
        /// it before changing state.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Zero until the first load and subscription finish, so later appearances neither reload
        /// nor subscribe again.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of toggles still waiting for confirmation; toggling is refused once it reaches 4.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Rows keyed by the device id of each row's first point, which is the id pushed messages
        /// are matched against.
        /// </summary>
        private readonly ConcurrentDictionary<long, ThreeDeviceTypeList> m_dictionary = new ConcurrentDictionary<long, ThreeDeviceTypeList>();
        /// <summary>
        /// One source per pending third-point id; cancelling it, by a pushed message or by its
        /// timeout, ends the pending state.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        public DiandongFaPage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribing only after the rows exist lets incoming messages find their device
                // in the dictionary.
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        private void AddNotify()
        {
            // Only messages whose device and third point match a row update it, and the update
            // happens on the main thread under the same lock the back handlers use.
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
                                if (m_dictionary.TryGetValue(model.DeviceId, out var item))
                                {
                                    if (item.ThreePointId == model.PointId)
                                    {
                                        item.Value3 = model.Value.ToString();
                                        item.ThreeUpdateTime = model.Time;
                                        item.Switching3 = false;
                                    }
                                    // Cancelling runs the registered callback on this thread,
                                    // which removes the source, lowers the pending count and
                                    // re-enables the row.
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
                    }
                });
            });
        }
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                // Clearing first means a failed request leaves an empty dictionary rather than
                // stale rows.
                m_dictionary.Clear();
                ArrayResult<IotDevicePoint> result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0 && result.Result != null)
                {
                    ThreeDeviceTypeList deviceList;
                    IotDevicePoint item;
                    var resultList = result.Result;
                    // Each step of three points becomes one row: for 7 points, rows start at
                    // indices 0, 3 and 6, and the last row gets only its first point.
                    for (int i = 0; i < resultList.Length; i += 3)
                    {
                        item = resultList[i];
                        deviceList = new ThreeDeviceTypeList()
                        {
                            Id = item.DeviceId,
                            Name = item.DeviceName,
                            DeviceType = item.DeviceType,
                            ComCode = item.DeviceCode,
                            SignalType = item.SignalType,
                            TypeId = item.DeviceTypeId,
                            Value = item.Value,
                            Status = item.DeviceStatus,
                            DevImage = $"dt{item.DeviceTypeId}.png",
                            Unit = item.Unit,
                            PointId = item.Id,
                            PointName = item.Name,
                            UpdateTime = item.UpdateTime,
                            Power = item.DevicePower,
                            Signal = item.DeviceSignal,
                            IsSwitch = true
                        };
                        // The second and third points are optional, so a short final group leaves
                        // those fields unset.
                        if (i + 1 < resultList.Length)
                        {
                            var p2 = resultList[i + 1];
                            deviceList.PointName2 = p2.Name;
                            deviceList.Unit2 = p2.Unit;
                            deviceList.TwoPointId = p2.Id;
                            deviceList.Value2 = p2.Value;
                            deviceList.TwoUpdateTime = p2.UpdateTime;
                        }
                        if (i + 2 < resultList.Length)
                        {
                            var p3 = resultList[i + 2];
                            deviceList.PointNames = p3.Name;
                            deviceList.ThreePointId = p3.Id;
                            deviceList.Unit3 = p3.Unit;
                            deviceList.Value3 = p3.Value;
                            deviceList.ThreeUpdateTime = p3.UpdateTime;
                        }
                        // The start index keeps API order, since dictionary enumeration order is
                        // not defined.
                        deviceList.OrderNo = i;
                        // If a later group starts with the same device id, TryAdd returns false
                        // and that group is dropped.
                        m_dictionary.TryAdd(deviceList.Id, deviceList);
                    }
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(device => device.OrderNo).ToList();
                    // Height is 80 per row; three rows request 240.
                    lvwPoints.HeightRequest = m_dictionary.Keys.Count * 80;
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
                if (!m_disposed)
                {
                    // Unsubscribing and setting the flag together, under the lock, stops any
                    // queued message handler from updating rows after the page is popped.
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                // Returning true after the flag is already set consumes repeated back presses
                // instead of navigating again.
                return true;
            }
        }
        private async void SwitchThree_Toggled(object sender, EventArgs e)
        {
            // Levels above 3 may not toggle.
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
            if (sender is StackLayout layout)
            {
                var data = layout.BindingContext;
                if (data is ThreeDeviceTypeList device)
                {
                    // IsSwitch is false while an earlier toggle on this row waits for
                    // confirmation.
                    if (!device.IsSwitch)
                    {
                        DependencyService.Get<IMessage>().ShortAlert($"设备({device.Name})正在操作");
                        return;
                    }
                    if (device.IsOnline)
                    {
                        if (device.Switching3)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the opposite of the current third-point state: "0" when it is on,
                        // "1" when it is off.
                        var result = await ApiClient.GetInstance().SetPointValueAsync(device.ThreePointId, device.BooleanValueThree ? "0" : "1");
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            device.IsSwitch = false;
                            device.Switching3 = true;
                            // The source cancels itself after 90000 ms, so a row whose
                            // confirmation never arrives is re-enabled after 90 seconds.
                            var tokenSource = new CancellationTokenSource(90000);
                            m_tokenSources.TryAdd(device.ThreePointId, tokenSource);
                            // The same callback handles both confirmation and timeout; when the
                            // timer fires it runs off the main thread, hence the dispatch for the
                            // bound properties.
                            tokenSource.Token.Register(() =>
                            {
                                // After the page is left the callback does nothing, so the count
                                // and row flags stay as they were.
                                if (!m_disposed)
                                {
                                    m_tokenSources.TryRemove(device.ThreePointId, out var _);
                                    Interlocked.Decrement(ref m_switchCount);
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        device.IsSwitch = true;
                                        device.Switching3 = false;
                                    });
                                }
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
            }
        }
        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ThreeDeviceTypeList device)
            {
                Navigation.PushAsync(new DianDongTyperPage(device.Id, device.Name, device.TypeId, device.IsOnline));
                // Clearing the selection lets the same row be tapped again; the resulting null
                // selection fails the type check and does nothing.
                lvwPoints.SelectedItem = null;
            }
        }
    }
}
