/*
 * Shows the measurement points of one device type as rows of up to four points each, then keeps
 * those rows current from pushed "Analog" messages. On first appearance the page fetches the
 * points, groups every four consecutive points into one row keyed by the first point's device id,
 * and binds the rows to the list. Only after that load does it subscribe to messages, which patch
 * a row's value and time on the main thread. Both back paths unsubscribe and set m_disposed, and
 * the message handler checks that flag under the same lock. Tapping a row opens that device's
 * detail page.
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
    /// <summary>
    /// 设备数据读取日期
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FourCollectionDatePage : ContentPage
    {
        /// <summary>
        /// Set once by the first back action; after that, message updates are ignored and a further
        /// hardware back press is swallowed.
        /// </summary>
        private bool m_disposed;

        private readonly int m_typeId;

        /// <summary>
        /// Flag of 0 or 1 that is set after the first load, so later appearances, such as returning
        /// from the detail page, neither reload nor subscribe again.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// Rows keyed by device id, so a pushed message can find its row in one lookup.
        /// </summary>
        private readonly ConcurrentDictionary<int, FourDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, FourDeviceTypeList>();

        public FourCollectionDatePage()
        {
            InitializeComponent();
        }

        public FourCollectionDatePage(string name, int typeId)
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
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 订阅监听事件
        /// </summary>
        private void AddNotify()
        {
            // Each message carries a device id and a point id; the device id picks the row and the
            // point id picks which of the four value slots to overwrite.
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
                                if (m_dictionary.TryGetValue(model.DeviceId, out var item))
                                {
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = model.Value;
                                    }
                                    else if (item.PointIdTwo == model.PointId)
                                    {
                                        item.Value2 = model.Value;
                                    }
                                    else if (item.PointIdThree == model.PointId)
                                    {
                                        item.Value3 = model.Value;
                                    }
                                    else if (item.PointIdFour == model.PointId)
                                    {
                                        item.Value4 = model.Value;
                                    }
                                    // The time is updated whenever the row is found, even if the
                                    // point id matches none of its four slots.
                                    item.UpdateTime = model.Time;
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
        /// 请求某个设备类型的设备
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var res = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden only when the call returns; if it throws, the catch
                // below shows an alert and the indicator keeps running.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (res.Status == 0 && res.Result != null)
                {
                    var items = res.Result;
                    m_dictionary.Clear();
                    // Consecutive points are folded into rows of four. For example, 10 points give
                    // rows at i = 0, 4 and 8. The last row fills only its first two slots, because
                    // the checks below stop at the array length.
                    for (int i = 0; i < items.Length; i += 4)
                    {
                        var item = items[i];
                        // Device-level fields and the first value slot come from the first point
                        // of the group.
                        var model = new FourDeviceTypeList
                        {
                            Id = item.DeviceId,
                            Name = item.DeviceName,
                            DeviceType = item.DeviceType,
                            ComCode = item.DeviceCode,
                            SignalType = item.SignalType,
                            DevImage = "dt" + item.DeviceTypeId.ToString() + ".png",
                            TypeId = item.DeviceTypeId,
                            Value = item.Value,
                            Status = item.DeviceStatus,
                            Unit = item.Unit,
                            PointId = item.Id,
                            PointName = item.Name,
                            UpdateTime = item.UpdateTime,
                            Power = item.DevicePower,
                            Signal = item.DeviceSignal
                        };
                        if (i + 1 < items.Length)
                        {
                            var item2 = items[i + 1];
                            model.PointIdTwo = item2.Id;
                            model.Unit2 = item2.Unit;
                            model.Value2 = item2.Value;
                            model.PointName2 = item2.Name;
                        }
                        if (i + 2 < items.Length)
                        {
                            var item3 = items[i + 2];
                            model.PointIdThree = item3.Id;
                            model.Unit3 = item3.Unit;
                            model.Value3 = item3.Value;
                            model.PointName3 = item3.Name;
                        }
                        if (i + 3 < items.Length)
                        {
                            var item4 = items[i + 3];
                            model.PointIdFour = item4.Id;
                            model.Unit4 = item4.Unit;
                            model.Value4 = item4.Value;
                            model.PointName4 = item4.Name;
                        }
                        // The start index is kept as OrderNo so the list can be rebuilt in
                        // response order.
                        model.OrderNo = i;
                        // TryAdd keeps the first row for a device id, so a later group whose first
                        // point has the same device id is dropped.
                        m_dictionary.TryAdd(model.Id, model);
                    }
                    // The rows are sorted by OrderNo because ConcurrentDictionary enumerates its
                    // values in no defined order.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy((item) => item.OrderNo).ToList();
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
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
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
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                }
                else
                {
                    // Returning true consumes the press, so a repeat back press after teardown
                    // does not navigate again.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void LvwDevices_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is FourDeviceTypeList item)
            {
                bool isOnline = false;
                // A status of 0 is the only value treated as online for the detail page.
                if (item.Status == 0)
                {
                    isOnline = true;
                }
                Navigation.PushAsync(new DeviceInfoPage(item.Name, item.Id, item.TypeId, isOnline));
            }
            // Clearing the selection lets the same row be tapped again. The change event this
            // raises has a null item, which the type check above skips.
            lvwPoints.SelectedItem = null;
        }
    }
}
