/*
 * Shows the devices of one device type as a list, each row holding up to twelve point readings,
 * and keeps those readings current from pushed messages. On first appearance the page fetches all
 * point records for the type and folds each run of twelve consecutive records into one row object.
 * It stores these rows in a dictionary keyed by device id and binds them to the list. Only after
 * that load does it subscribe to "Analog" pushes from LoginPage, which write new values into the
 * matching row's slot. Leaving through either back path unsubscribes under a lock shared with the
 * push handler, and tapping a row opens a detail page for that device.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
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
    public partial class SixWarmTemplatePage : ContentPage
    {
        /// <summary>
        /// Set once the page has unsubscribed on back navigation; the push handler checks it under
        /// the same lock so no update is applied after leaving.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Rows keyed by device id, filled by RequestDeviceTypeData and looked up by the push
        /// handler, which changes the entries it finds here.
        /// </summary>
        private readonly ConcurrentDictionary<int, ManyDeviceDateList> m_dictionary = new ConcurrentDictionary<int, ManyDeviceDateList>();
        /// <summary>
        /// 0 until the first load and subscription finish, then 1, so returning from the detail
        /// page neither reloads nor subscribes a second time. It is set even when the request
        /// failed, because RequestDeviceTypeData catches its own exceptions, so a failed load is
        /// not retried on a later appearance.
        /// </summary>
        private int m_dataLoad;

        public SixWarmTemplatePage(string name, int typeId)
        {
            this.InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribing only after the load means pushes always look up rows that were
                // already built rather than an empty dictionary.
                AddNotify();
                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (LoginPage sender, MessagePushModelAnalog model) =>
            {
                // The update is posted to the main thread because it changes objects bound to the
                // list view.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Shares the lock with both back handlers, so a queued update that runs after
                    // the page was left sees m_disposed and does nothing.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Pushes for devices that are not on this page find no row and are
                                // ignored.
                                if (m_dictionary.TryGetValue(model.DeviceId, out var deviceData))
                                {
                                    // 设备点位更新
                                    if (deviceData.PointId == model.PointId)
                                    {
                                        // The chain compares the pushed point id with each of the
                                        // twelve slots in order, and only the first matching slot
                                        // receives the value.
                                        deviceData.Value = model.Value;
                                    }
                                    else if (deviceData.PointIdTwo == model.PointId)
                                    {
                                        deviceData.Value2 = model.Value;
                                    }
                                    else if (deviceData.PointIdThree == model.PointId)
                                    {
                                        deviceData.Value3 = model.Value;
                                    }
                                    else if (deviceData.PointId4 == model.PointId)
                                    {
                                        deviceData.Value4 = model.Value;
                                    }
                                    else if (deviceData.PointId5 == model.PointId)
                                    {
                                        deviceData.Value5 = model.Value;
                                    }
                                    else if (deviceData.PointId6 == model.PointId)
                                    {
                                        deviceData.Value6 = model.Value;
                                    }
                                    else if (deviceData.PointId7 == model.PointId)
                                    {
                                        deviceData.Value7 = model.Value;
                                    }
                                    else if (deviceData.PointId8 == model.PointId)
                                    {
                                        deviceData.Value8 = model.Value;
                                    }
                                    else if (deviceData.PointId9 == model.PointId)
                                    {
                                        deviceData.Value9 = model.Value;
                                    }
                                    else if (deviceData.PointId10 == model.PointId)
                                    {
                                        deviceData.Value10 = model.Value;
                                    }
                                    else if (deviceData.PointId11 == model.PointId)
                                    {
                                        deviceData.Value11 = model.Value;
                                    }
                                    else if (deviceData.PointId12 == model.PointId)
                                    {
                                        deviceData.Value12 = model.Value;
                                    }
                                    // The update time is refreshed whenever the device is found,
                                    // even if the point id matched none of the slots.
                                    deviceData.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception while applying a push is reported as a short
                                // network alert rather than passed on.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Fetches every point record for the type and rebuilds the rows, assuming the server
        /// returns each device's records as a consecutive block of twelve.
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The busy indicator is hidden as soon as a response arrives, whatever its status;
                // if the call throws, it stays visible.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // Only a status of 0 counts as success; any other status leaves the list as it
                // was, with no message.
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var devices = result.Result;
                        // Rows are rebuilt from scratch so stale devices do not remain; when
                        // Result is null this is skipped and the old rows are rebound below.
                        m_dictionary.Clear();
                        // Each step takes one block: with 24 records rows start at indices 0 and
                        // 12; with 14 records the second row gets only its first two slots and the
                        // rest stay at their defaults.
                        for (int i = 0; i < devices.Length; i += 12)
                        {
                            // Device-level fields such as name, status, power and signal come only
                            // from the first record of the block.
                            var device = devices[i];
                            ManyDeviceDateList data = new ManyDeviceDateList()
                            {
                                Id = device.DeviceId,
                                Name = device.DeviceName,
                                DeviceType = device.DeviceType,
                                ComCode = device.DeviceCode,
                                SignalType = device.SignalType,
                                DevImage = $"dt{device.DeviceTypeId}.png",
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
                                var deviceTwo = devices[i + 1];
                                data.PointIdTwo = deviceTwo.Id;
                                // This overwrites the name taken from the first record, so
                                // PointName ends up holding the second record's name whenever
                                // there is one.
                                data.PointName = deviceTwo.Name;
                                data.Unit2 = deviceTwo.Unit;
                                data.Value2 = deviceTwo.Value;
                            }
                            if (i + 2 < devices.Length)
                            {
                                var deviceThree = devices[i + 2];
                                data.PointIdThree = deviceThree.Id;
                                data.Value3 = deviceThree.Value;
                            }
                            if (i + 3 < devices.Length)
                            {
                                var deviceFour = devices[i + 3];
                                data.PointId4 = deviceFour.Id;
                                // Names are kept only from the 2nd, 4th, 6th, 8th, 10th and 12th
                                // records (PointName to PointName6); the other records supply just
                                // an id and value, and units come only from the first two.
                                data.PointName2 = deviceFour.Name;
                                data.Value4 = deviceFour.Value;
                            }
                            if (i + 4 < devices.Length)
                            {
                                var deviceFive = devices[i + 4];
                                data.PointId5 = deviceFive.Id;
                                data.Value5 = deviceFive.Value;
                            }
                            if (i + 5 < devices.Length)
                            {
                                var deviceSix = devices[i + 5];
                                data.PointId6 = deviceSix.Id;
                                data.PointName3 = deviceSix.Name;
                                data.Value6 = deviceSix.Value;
                            }
                            if (i + 6 < devices.Length)
                            {
                                var deviceSeven = devices[i + 6];
                                data.PointId7 = deviceSeven.Id;
                                data.Value7 = deviceSeven.Value;
                            }
                            if (i + 7 < devices.Length)
                            {
                                var deviceEight = devices[i + 7];
                                data.PointId8 = deviceEight.Id;
                                data.PointName4 = deviceEight.Name;
                                data.Value8 = deviceEight.Value;
                            }
                            if (i + 8 < devices.Length)
                            {
                                var deviceNight = devices[i + 8];
                                data.PointId9 = deviceNight.Id;
                                data.Value9 = deviceNight.Value;
                            }
                            if (i + 9 < devices.Length)
                            {
                                var deviceTen = devices[i + 9];
                                data.PointId10 = deviceTen.Id;
                                data.PointName5 = deviceTen.Name;
                                data.Value10 = deviceTen.Value;
                            }
                            if (i + 10 < devices.Length)
                            {
                                var deviceEleven = devices[i + 10];
                                data.PointId11 = deviceEleven.Id;
                                data.Value11 = deviceEleven.Value;
                            }
                            if (i + 11 < devices.Length)
                            {
                                var device12 = devices[i + 11];
                                data.PointId12 = device12.Id;
                                data.PointName6 = device12.Name;
                                data.Value12 = device12.Value;
                            }
                            // The block's start index (0, 12, 24, …) is stored so the rows can be
                            // put back in server order, since the dictionary does not keep
                            // insertion order.
                            data.OrderNo = i;
                            // If two blocks carry the same device id, TryAdd keeps the first and
                            // the later block is dropped.
                            m_dictionary.TryAdd(data.Id, data);
                        }
                    }
                    // A fresh sorted list is bound, ordering rows by their block start index.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Toolbar back: unsubscribes, pops the page and marks it disposed under the lock; further
        /// taps do nothing.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Hardware back: the first press unsubscribes and lets the base class navigate, and later
        /// presses return true to consume the event.
        /// </summary>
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
                {
                    // Returning true means the page has already been left through this path, so
                    // the press is swallowed.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The detail page is opened with the device id and name of the tapped row.
            if (e.SelectedItem is ManyDeviceDateList data)
            {
                Navigation.PushAsync(new SixWarmHumidPointPage(data.Id, data.Name));
            }
            // Clearing the selection lets the same row be tapped again; the handler fires again
            // with a null item, which the type check above skips.
            lvwPoints.SelectedItem = null;
        }
    }
}
