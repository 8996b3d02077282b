/*
 * Shows one device's points as a list and lets the user switch a point's value. On first
 * appearance it loads the points from the API into a dictionary keyed by point id, then subscribes
 * to "Digital" push messages that update those points. A switch tap sends the toggled value, marks
 * the point busy and starts a 90-second token; a push for that point or the timeout fires the
 * token's callback, which clears the busy flags. Either back path unsubscribes and sets m_disposed
 * under a lock on the page, and the push handler checks that flag.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DianDongTyperPage : ContentPage
    {
        /// <summary>
        /// True while no switch command is pending. It gates every point on the page, so only one
        /// switch runs at a time, and only the token callback sets it back to true.
        /// </summary>
        private bool m_switchesNumber = true;
        private bool m_isOnline;
        /// <summary>
        /// An int, not a bool, so Thread.VolatileRead and VolatileWrite can be used on it; 0 means
        /// the points have not been loaded yet.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Set once by either back path. The push handler and the token callback skip their work
        /// after it is set.
        /// </summary>
        private bool m_disposed;

        private readonly int m_deviceTypeId;
        private readonly int m_deviceId;
        private readonly string m_deviceName;

        /// <summary>
        /// Point models keyed by point id, so a push message can find its row directly.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// At most one pending timeout per point id; TryAdd leaves an existing entry in place.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        public DianDongTyperPage(int deviceId, string deviceName, int typeId, bool onLine)
        {
            InitializeComponent();
            m_deviceId = deviceId;
            m_deviceName = deviceName;
            m_deviceTypeId = typeId;
            lblTitle.Text = m_deviceName;
            m_isOnline = onLine;
        }

        void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads and subscribes only on the first appearance, so returning from a pushed page
            // neither reloads the list nor adds a second subscription. PointInit returns at its
            // first await, so the flag is set before loading finishes.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                PointInit();
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Listens only for messages sent by a LoginPage under "Digital"; the null source
            // accepts any sender instance of that type.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (LoginPage sender, MessagePushModelDigital model) =>
            {
                // Marshalled to the main thread because the point properties changed here drive
                // the bound list.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out var point))
                                {
                                    point.Value = model.Value.ToString();
                                    point.UpdateTime = model.Time;
                                    point.Switching1 = false;
                                    // Cancelling runs the callback registered in Switch_Tapped,
                                    // which removes this entry and re-enables switching.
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

            }, null);
        }

        private async void PointInit()
        {
            try
            {
                // An id of 0 skips loading, so the list stays empty.
                if (m_deviceId != 0)
                {
                    var array = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);

                    // Only status 0 fills the list; any other status leaves it unchanged without a
                    // message.
                    if (array.Status == 0)
                    {
                        var pointArray = array.Result;
                        if (pointArray != null)
                        {
                            m_dictionary.Clear();
                            var orderNo = 1;
                            foreach (var item in pointArray)
                            {
                                var model = new PointDataModel
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    SignalType = item.SignalType,
                                    DataType = item.DataType,
                                    RwMode = item.RwMode,
                                    DeviceTypeId = m_deviceTypeId,
                                    Value = item.Value,
                                    Unit = item.Unit,
                                    UpdateTime = item.UpdateTime,
                                    OrderNo = orderNo++
                                };

                                m_dictionary.TryAdd(model.Id, model);
                            }
                            lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make the unsubscribe and pop run once, even if the back button is
            // tapped repeatedly.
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
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    // Once the page is marked disposed, a further hardware back press is reported
                    // as handled and does nothing.
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        void Video_Tapped(object sender, EventArgs e)
        {

        }

        async void Switch_Tapped(object sender, EventArgs e)
        {
            // For example, level 4 is refused and level 3 is allowed.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchesNumber)
            {
                if (sender is AbsoluteLayout view)
                {
                    if (view.BindingContext is PointDataModel point)
                    {
                        if (m_isOnline)
                        {
                            if (point.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            // Sends the opposite of the current state: "0" when the point is on,
                            // "1" when it is off.
                            var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                            // The busy flags and timeout are set only after the server accepts the
                            // command; on failure the server's message is shown.
                            if (result.Status == 0)
                            {
                                m_switchesNumber = false;
                                point.Switching1 = true;
                                // The token cancels itself after 90000 ms (90 s). A push message
                                // for this point cancels it sooner, and both paths run the
                                // callback below.
                                var cts = new CancellationTokenSource(90000);
                                m_tokenSources.TryAdd(point.Id, cts);
                                cts.Token.Register(() =>
                                {
                                    // After the page is disposed, the callback leaves the flags
                                    // and the dictionary entry as they are.
                                    if (!m_disposed)
                                    {
                                        m_tokenSources.TryRemove(point.Id, out _);
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            point.Switching1 = false;
                                            m_switchesNumber = true;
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
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
            }
        }

        void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel point)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
            }
            // Clearing the selection lets the same row be tapped again. This raises the event once
            // more with a null item, which the type check ignores.
            lvwPoints.SelectedItem = null;
        }
    }
}
