/*
 * Shows the points of one device as list rows that each pair two consecutive points, then keeps
 * those rows current from pushed "Analog" messages. On first appearance it loads the points
 * through the API client, builds the rows and only then subscribes, so incoming messages always
 * find filled dictionaries. Both back paths share a lock on the page and the m_disposed flag, so
 * the subscription is removed once and late updates are dropped. Selecting a row opens the history
 * chart of that row's first point.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Pages.Home;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SixWarmHumidPointPage : ContentPage
    {
        /// <summary>
        /// Rows keyed by the Id of the first point of each pair; its values are the list items
        /// themselves.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_pointTionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// The same row objects keyed by the second point's Id, so a message for either point of a
        /// pair reaches the shared row.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_point2Tionary = new ConcurrentDictionary<long, PointDataModel>();
        private bool m_disposed;
        /// <summary>
        /// Stays 0 until the first load and subscription finish, so coming back from a pushed page
        /// neither reloads nor subscribes again.
        /// </summary>
        private int m_dataLoad;
        private readonly int m_deviceId;
        private readonly string m_deviceName;

        public SixWarmHumidPointPage(int devId, string name)
        {
            InitializeComponent();

            lblTitle.Text = name;

            m_deviceName = name;
            m_deviceId = devId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await PointInit();

                // Subscribing after PointInit means lookups in the handler run against the loaded
                // rows.
                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            // The indicator is hidden on every appearance, including when loading was skipped or
            // failed.
            indicator.IsRunning = false;

            indicator.IsVisible = false;
        }

        // Notify
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // The row update is posted to the main thread because it changes items bound to
                // the list.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // Once a back path has run, updates still queued on the main thread are
                        // ignored.
                        if (m_disposed)
                            return;

                        try
                        {
                            // A first point updates both Value and UpdateTime, while a second
                            // point sets only Value2, so a row's time follows its first point.
                            if (m_pointTionary.TryGetValue(model.PointId, out var point))
                            {
                                point.Value = model.Value;

                                point.UpdateTime = model.Time;
                            }
                            else if (m_point2Tionary.TryGetValue(model.PointId, out var row))
                            {
                                row.Value2 = model.Value;
                            }
                        }
                        catch
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        // Init
        private async Task PointInit()
        {
            m_pointTionary.Clear();
            m_point2Tionary.Clear();

            // With device id 0 both dictionaries stay empty and ItemsSource is left untouched.
            if (m_deviceId == 0)
                return;

            try
            {
                // Point
                var result_points = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);

                if (result_points.Status == 0)
                {
                    var points = result_points.Result;

                    if (points != null)
                    {
                        // Walks the points two at a time: for points a, b, c, d, e the rows are
                        // (a,b), (c,d) and (e) with OrderNo 0, 2 and 4, and e has no second half.
                        for (int i = 0; i < points.Length; i += 2)
                        {
                            var point = points[i];
                            var itemPoint = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                DeviceTypeId = 33,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = point.UpdateTime
                            };

                            if (i + 1 < points.Length)
                            {
                                var point2 = points[i + 1];

                                itemPoint.PointName2 = point2.Name;
                                itemPoint.Unit2 = point2.Unit;
                                itemPoint.Value2 = point2.Value;

                                // TryAdd ignores a repeated Id, so the first row to claim that Id
                                // keeps it.
                                m_point2Tionary.TryAdd(point2.Id, itemPoint);
                            }

                            itemPoint.OrderNo = i;

                            m_pointTionary.TryAdd(itemPoint.Id, itemPoint);
                        }

                        // Sorting by OrderNo restores the API order, since dictionary enumeration
                        // order is not defined.
                        lvwPoints.ItemsSource = m_pointTionary.Values
                                                             .OrderBy(item => item.OrderNo)
                                                             .ToList();
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // "返回"响应
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Together with m_disposed, the lock makes the button and the hardware back key
            // unsubscribe and leave only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");

                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        // 点击返回按钮
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");

                    m_disposed = true;
                }

                else
                    return true;
            }

            return base.OnBackButtonPressed();
        }

        // "更多"响应
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Home.BasicInfoPage(m_deviceId));
        }

        // 点击曲线图
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as PointDataModel;

            if (item != null)
            {
                // Only the first point's Id, name and unit are passed on, so this opens the
                // history of the row's first point.
                Navigation.PushAsync(new ManyHisDataPage(item.Id, item.Name, item.Unit, item.DeviceTypeId, true));
            }

            // Clearing the selection lets the same row be tapped again, and the null check skips
            // the ItemSelected event this raises.
            lvwPoints.SelectedItem = null;
        }
    }
}
