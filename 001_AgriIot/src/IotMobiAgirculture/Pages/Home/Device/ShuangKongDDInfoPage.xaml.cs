/*
 * Shows the data points of one device in a list and lets the user toggle them through two switch
 * groups. On first appearance it loads the points from the API into a dictionary keyed by point
 * id, binds a list of them, and subscribes to "Digital" messages sent by LoginPage. Each pushed
 * message updates the matching point's value and time and cancels that point's pending timeout. A
 * successful switch request closes its group's gate until that cancellation arrives or 90 seconds
 * pass. Both back paths unsubscribe and set m_disposed, which the push handler and the timeout
 * callbacks check before doing any work.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuangKongDDInfoPage : ContentPage
    {
        /// <summary>
        /// Set when the user leaves the page. It is written under lock(this) by both back handlers
        /// and read by the push handler and the token callbacks, so they do nothing once the page
        /// is gone.
        /// </summary>
        private bool m_disposed;
        private readonly int m_deviceId;
        private readonly string m_deviceName;
        private readonly bool m_online;
        /// <summary>
        /// Holds 0 or 1, so OnAppearing loads points and subscribes only on the first appearance;
        /// coming back from a pushed page does not reload.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Page-wide gates, one per switch group. While a gate is false, every tap in that group
        /// shows a busy alert, whichever point was tapped.
        /// </summary>
        private bool m_switch1 = true;
        private bool m_switch2 = true;
        /// <summary>
        /// Only points placed here by PointInit can receive pushed updates, because the push
        /// handler looks them up by id.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// At most one pending timeout per point id, shared by both switch groups; cancelling the
        /// source is how a push ends the wait.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        public ShuangKongDDInfoPage(int devId, string name, bool online)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_deviceName = name;
            m_online = online;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // PointInit is async void and is not awaited, so the flag is set before the points
            // have finished loading.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                lblTitle.Text = m_deviceName;
                PointInit();
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            // Runs on every appearance, not only the first one.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        private void AddNotify()
        {
            // The push may arrive off the UI thread, so the update is marshalled to the main
            // thread and done under the same lock as the back handlers.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                            return;
                        try
                        {
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                            {
                                point.Value = model.Value.ToString();
                                point.UpdateTime = model.Time;
                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource source))
                                {
                                    // Cancel runs the callback registered in the tap handler,
                                    // which removes this entry and queues the gate reset.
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

        private async void PointInit()
        {
            try
            {
                // A device id of 0 leaves the list unbound.
                if (m_deviceId == 0)
                    return;
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                // A non-zero status or a null array leaves the current list and dictionary
                // untouched.
                if (result.Status != 0)
                    return;
                IotPoint[] points = result.Result;
                if (points == null)
                    return;
                // Dictionary enumeration order is not guaranteed, so OrderNo keeps the API order.
                // For example, three points get OrderNo 1, 2 and 3 and are bound in that order.
                m_dictionary.Clear();
                int orderNo = 1;
                foreach (IotPoint point in points)
                {
                    PointDataModel model = new PointDataModel
                    {
                        Id = point.Id,
                        Name = point.Name,
                        SignalType = point.SignalType,
                        DataType = point.DataType,
                        RwMode = point.RwMode,
                        DeviceTypeId = m_deviceId,
                        Value = point.Value,
                        Unit = point.Unit,
                        UpdateTime = point.UpdateTime
                    };
                    model.OrderNo = orderNo++;
                    // If an id appears twice, TryAdd keeps the first point with that id.
                    m_dictionary.TryAdd(model.Id, model);
                }
                lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make a second tap a no-op, so PopAsync is not called twice.
            lock (this)
            {
                if (!m_disposed)
                {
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
                // Returning true marks the press as handled without calling the base again.
                if (m_disposed)
                    return true;
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                m_disposed = true;
            }
            return base.OnBackButtonPressed();
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        private async void Switch_Tapped1(object sender, EventArgs e)
        {
            // The checks run in this order: permission (a level above 3 is refused), the group
            // gate, the sender, online state, then the point's own switching flag.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (!m_switch1)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }
            if (!(sender is AbsoluteLayout layout))
                return;
            if (!(layout.BindingContext is PointDataModel point))
                return;
            if (!m_online)
            {
                await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                return;
            }
            if (point.Switching1)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }
            // Sends "0" when the point is currently true and "1" otherwise, which toggles it.
            Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
            if (result.Status == 0)
            {
                m_switch1 = false;
                point.Switching1 = true;
                // After 90000 ms (90 seconds) the token cancels by itself and runs the same reset
                // callback that a push would trigger.
                CancellationTokenSource source = new CancellationTokenSource(90000);
                m_tokenSources.TryAdd(point.Id, source);
                source.Token.Register(() =>
                {
                    // After the page is left, the callback exits before it removes the entry or
                    // reopens the gate.
                    if (m_disposed)
                        return;
                    m_tokenSources.TryRemove(point.Id, out CancellationTokenSource removed);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        m_switch1 = true;
                        point.Switching1 = false;
                    });
                });
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
        }

        /// <summary>
        /// Works like Switch_Tapped1 but uses m_switch2 and Switching2. Timeouts still go into the
        /// shared m_tokenSources, keyed by point id.
        /// </summary>
        private async void Switch_Tapped2(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (!m_switch2)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }
            if (!(sender is AbsoluteLayout layout))
                return;
            if (!(layout.BindingContext is PointDataModel point))
                return;
            if (!m_online)
            {
                await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                return;
            }
            if (point.Switching2)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }
            Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
            if (result.Status == 0)
            {
                m_switch2 = false;
                point.Switching2 = true;
                // After 90000 ms (90 seconds) the token cancels by itself and runs the same reset
                // callback that a pushed value for this point would trigger.
                CancellationTokenSource source = new CancellationTokenSource(90000);
                m_tokenSources.TryAdd(point.Id, source);
                source.Token.Register(() =>
                {
                    if (m_disposed)
                        return;
                    m_tokenSources.TryRemove(point.Id, out CancellationTokenSource removed);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        m_switch2 = true;
                        point.Switching2 = false;
                    });
                });
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Opens the history page for the tapped point, passing its id, name and unit.
            if (e.SelectedItem is PointDataModel point)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
            }
            // Clearing the selection lets the same row be tapped again.
            lvwPoints.SelectedItem = null;
        }
    }
}
