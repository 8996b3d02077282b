/*
 * Shows one device type's devices as a list in which each row pairs two consecutive data points
 * from the server. On the first appearance the page loads the points through ApiClient, then
 * subscribes to "Analog" pushes that update the matching row's values and time in place. Rows live
 * in m_dictionary keyed by device id, which both the loader and the push handler read. The back
 * button and the hardware back path mark the page disposed under the same lock the push handler
 * takes, so later pushes are ignored. Selecting a row opens that device's detail page.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// 设备栏目内选项页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneDeviceTypePage : ContentPage
    {
        /// <summary>
        /// Set once when the page is left; the push handler and both back paths check it under
        /// lock(this).
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        private readonly ConcurrentDictionary<int, OneDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, OneDeviceTypeList>();

        /// <summary>
        /// Stays 0 until the first load and subscription finish, then becomes 1, so later
        /// appearances neither reload nor subscribe again.
        /// </summary>
        private int m_dataLoad;

        public OneDeviceTypePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if(Volatile.Read(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribing after the load lets pushes find their rows in m_dictionary. The flag
                // is set even when the load failed, because RequestDeviceTypeData catches its own
                // exceptions.
                AddNotify();
                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // The handler moves to the main thread because it changes row properties shown by
                // the list.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                            return;

                        try
                        {
                            // A push for a device not in this list changes nothing. When the
                            // device is found, its time is updated even if the point matches
                            // neither of the row's two points.
                            if (m_dictionary.TryGetValue(model.DeviceId, out OneDeviceTypeList item))
                            {
                                if (item.PointId == model.PointId)
                                {
                                    item.Value = model.Value;
                                }
                                else if (item.TwoPointId == model.PointId)
                                {
                                    item.Value2 = model.Value;
                                }
                                item.UpdateTime = model.Time;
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

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The spinner is hidden for any status once the call returns. If the call throws,
                // it stays visible.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // Only status 0 fills the list. Status -10 shows an alert, and any other status
                // shows nothing.
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var points = result.Result;
                        m_dictionary.Clear();
                        // Points are taken two at a time, and each pair becomes one row keyed by
                        // the first point's device id. For 5 points, rows start at indices 0, 2
                        // and 4, and the last row has no second point.
                        for (int i = 0; i < points.Length; i += 2)
                        {
                            var item = points[i];
                            var list = new OneDeviceTypeList
                            {
                                Id = item.DeviceId,
                                Name = item.DeviceName,
                                DeviceType = item.DeviceType,
                                ComCode = item.DeviceCode,
                                SignalType = item.SignalType,
                                DevImage = "dt" + item.DeviceTypeId + ".png",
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
                            if (i + 1 < points.Length)
                            {
                                var point = points[i + 1];
                                list.PointName2 = point.Name;
                                list.TwoPointId = point.Id;
                                list.Unit2 = point.Unit;
                                list.Value2 = point.Value;
                            }

                            // OrderNo holds the even index of the row's first point so that the
                            // server order can be restored later.
                            list.OrderNo = i;
                            // If a device id repeats, TryAdd keeps the earlier row and drops the
                            // later pair.
                            m_dictionary.TryAdd(list.Id, list);
                        }
                        // The rows are sorted by OrderNo because the order of the dictionary's
                        // values is not defined.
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

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_disposed)
                    return;
                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                Navigation.PopAsync();
                // Because the flag is set inside the same lock, a second tap returns early instead
                // of popping again.
                m_disposed = true;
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
                    return base.OnBackButtonPressed();
                }
                // Once the page is disposed, returning true consumes the back press.
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is OneDeviceTypeList device)
            {
                Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, device.IsOnline));
            }

            // Clearing the selection lets the same row be tapped again. This re-enters the handler
            // with a null item, which the type check skips.
            lvwPoints.SelectedItem = null;
        }
    }
}
