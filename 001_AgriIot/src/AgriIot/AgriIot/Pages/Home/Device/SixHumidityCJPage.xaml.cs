/*
 * Shows the devices of one device type and keeps their readings live. On first appearance the page
 * fetches the monitoring points for the type, folds consecutive points into ManyDeviceDateList
 * rows keyed by device id in a concurrent dictionary, and binds the rows to the list view. It then
 * subscribes to "Analog" pushes from LoginPage, which write the matching value slot of a row on
 * the main thread. Leaving by the back icon or the hardware back button unsubscribes and sets
 * m_disposed, which the push handler checks under the same lock so late pushes are dropped.
 * Selecting a row opens SixWarmHumidPointPage for that device.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
using AgriIot.Serve;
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
    public partial class SixHumidityCJPage : ContentPage
    {
        /// <summary>
        /// Set once the page is left; it is read and written under lock(this) in the back handlers
        /// and the push handler, so rows are not touched and the unsubscribe or pop does not run a
        /// second time after that.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// 0 until the first load and subscription have finished, then 1; accessed with
        /// Thread.VolatileRead/VolatileWrite so later OnAppearing calls, e.g. on returning from the
        /// point page, skip reloading and resubscribing.
        /// </summary>
        private int m_dataLoad = 0;
        private readonly int m_typeId;
        /// <summary>
        /// Rows keyed by DeviceId; the same row objects are handed to lvwPoints, so the push
        /// handler edits the displayed rows in place.
        /// </summary>
        private readonly ConcurrentDictionary<int, ManyDeviceDateList> m_dictionary = new ConcurrentDictionary<int, ManyDeviceDateList>();

        /// <summary>
        /// 启动六要素温湿度／ CO2 界面
        /// </summary>
        public SixHumidityCJPage(string name, int typeId)
        {
            InitializeComponent();
            // Kept for the one-time load in OnAppearing.
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Loading finishes before the subscription is made, so pushes are only applied
                // once the dictionary holds rows.
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        private void AddNotify()
        {
            // The subscription is keyed by this page, the sender type LoginPage and the message
            // name "Analog"; the Unsubscribe calls in the back handlers use the same three to
            // remove it.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Marshals to the UI thread because the handler writes properties of rows bound to
                // the list view.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Same lock as the back handlers, so a push cannot be applied while the page
                    // is being left.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                ManyDeviceDateList item;
                                // Pushes for device ids with no row are ignored.
                                if (m_dictionary.TryGetValue(model.DeviceId, out item))
                                {
                                    // The point id is compared against the twelve slots in order
                                    // and only the first match is written; e.g. a push whose
                                    // PointId equals item.PointId4 sets Value4.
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
                                    else if (item.PointId4 == model.PointId)
                                    {
                                        item.Value4 = model.Value;
                                    }
                                    else if (item.PointId5 == model.PointId)
                                    {
                                        item.Value5 = model.Value;
                                    }
                                    else if (item.PointId6 == model.PointId)
                                    {
                                        item.Value6 = model.Value;
                                    }
                                    else if (item.PointId7 == model.PointId)
                                    {
                                        item.Value7 = model.Value;
                                    }
                                    else if (item.PointId8 == model.PointId)
                                    {
                                        item.Value8 = model.Value;
                                    }
                                    else if (item.PointId9 == model.PointId)
                                    {
                                        item.Value9 = model.Value;
                                    }
                                    else if (item.PointId10 == model.PointId)
                                    {
                                        item.Value10 = model.Value;
                                    }
                                    else if (item.PointId11 == model.PointId)
                                    {
                                        item.Value11 = model.Value;
                                    }
                                    else if (item.PointId12 == model.PointId)
                                    {
                                        item.Value12 = model.Value;
                                    }
                                    // Runs even when no slot matched, so the row's time advances
                                    // for any push on that device.
                                    item.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception while applying a push is reported only as a short
                                // network-error toast.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }

                        }
                    }

                });
            });
        }
        /// <summary>
        /// 按设备类型请求监测点数据
        /// </summary>
        /// <param name="DeviceTypeId">设备类型编码</param>
        private async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                // Fetches every monitoring point for the device type through the shared ApiClient
                // instance.
                ArrayResult<IotDevicePoint> result = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);

                // The busy indicator is stopped as soon as the call returns, whatever the status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                // Only status 0 fills the list; any other status leaves the list as it was, with
                // no message.
                if (result.Status == 0)
                {
                    var models = result.Result;
                    if (models != null)
                    {
                        // Clears earlier rows so a reload does not mix in devices from a previous
                        // result.
                        m_dictionary.Clear();
                        // Each even index i starts a candidate row that takes up to twelve
                        // consecutive points from i onward into Value..Value12; names come from
                        // the odd offsets 1, 3, 5, 7, 9 and 11 into PointName..PointName6, and
                        // units only from offsets 0 and 1. Bounds checks leave slots past the
                        // array end unset; e.g. with 5 points and i = 4 only the first slot is
                        // filled.
                        for (int i = 0; i < models.Length; i = i + 2)
                        {
                            var model = models[i];
                            // Device fields, the image name and the first slot come from the point
                            // at i; e.g. DeviceTypeId 7 gives DevImage "dt7.png".
                            var item = new ManyDeviceDateList()
                            {
                                Id = model.DeviceId,
                                Name = model.DeviceName,
                                DeviceType = model.DeviceType,
                                ComCode = model.DeviceCode,
                                SignalType = model.SignalType,
                                DevImage = $"dt{model.DeviceTypeId}.png",
                                TypeId = model.DeviceTypeId,
                                Value = model.Value,
                                Status = model.DeviceStatus,
                                Unit = model.Unit,
                                PointId = model.Id,
                                PointName = model.Name,
                                UpdateTime = model.UpdateTime,
                                Power = model.DevicePower,
                                Signal = model.DeviceSignal,
                            };

                            if (i + 1 < models.Length)
                            {
                                var model2 = models[i + 1];
                                item.PointIdTwo = model2.Id;
                                // Overwrites the name taken from models[i], so PointName shows the
                                // second point's name.
                                item.PointName = model2.Name;
                                item.Unit2 = model2.Unit;
                                item.Value2 = model2.Value;
                            }

                            if (i + 2 < models.Length)
                            {
                                var model3 = models[i + 2];
                                item.PointIdThree = model3.Id;
                                item.Value3 = model3.Value;
                            }

                            if (i + 3 < models.Length)
                            {
                                var model4 = models[i + 3];
                                item.PointId4 = model4.Id;
                                item.PointName2 = model4.Name;
                                item.Value4 = model4.Value;
                            }

                            if (i + 4 < models.Length)
                            {
                                var model5 = models[i + 4];
                                item.PointId5 = model5.Id;
                                item.Value5 = model5.Value;
                            }

                            if (i + 5 < models.Length)
                            {
                                var model6 = models[i + 5];
                                item.PointId6 = model6.Id;
                                item.PointName3 = model6.Name;
                                item.Value6 = model6.Value;
                            }

                            if (i + 6 < models.Length)
                            {
                                var model7 = models[i + 6];
                                item.PointId7 = model7.Id;
                                item.Value7 = model7.Value;
                            }

                            if (i + 7 < models.Length)
                            {
                                var model8 = models[i + 7];
                                item.PointId8 = model8.Id;
                                item.PointName4 = model8.Name;
                                item.Value8 = model8.Value;
                            }

                            if (i + 8 < models.Length)
                            {
                                var model9 = models[i + 8];
                                item.PointId9 = model9.Id;
                                item.Value9 = model9.Value;
                            }
                            if (i + 9 < models.Length)
                            {
                                var model10 = models[i + 9];
                                item.PointId10 = model10.Id;
                                item.PointName5 = model10.Name;
                                item.Value10 = model10.Value;
                            }
                            if (i + 10 < models.Length)
                            {
                                var model11 = models[i + 10];
                                item.PointId11 = model11.Id;
                                item.Value11 = model11.Value;
                            }
                            if (i + 11 < models.Length)
                            {
                                var model12 = models[i + 11];
                                item.PointId12 = model12.Id;
                                item.PointName6 = model12.Name;
                                item.Value12 = model12.Value;
                            }

                            // OrderNo records the starting index so the list can be sorted back
                            // into server order.
                            item.OrderNo = i;
                            // TryAdd keeps the first row built for a DeviceId; later rows with the
                            // same id are discarded, e.g. for a single device with twelve points,
                            // the rows starting at i = 2, 4, … 10.
                            m_dictionary.TryAdd(item.Id, item);
                        }
                    }
                    // Dictionary enumeration order is unspecified, so rows are sorted by OrderNo;
                    // this also runs when Result is null and rebinds whatever the dictionary
                    // holds.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }

            }
            catch (Exception ex)
            {
                // A failure in the request or in building the rows is reported only as a short
                // network-error toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        /// <summary>
        /// Back icon handler; the m_disposed check under the lock makes repeated taps pop the page
        /// only once.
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
        /// Hardware back; the first press unsubscribes and lets the base handler navigate back, and
        /// once disposed, returning true marks later presses as handled so nothing more happens.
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
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }



        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ManyDeviceDateList item)
            {
                // Opens the detail page for the tapped device using its DeviceId and name.
                Navigation.PushAsync(new SixWarmHumidPointPage(item.Id, item.Name));
            }
            // Clearing the selection lets the same row be tapped again; it raises ItemSelected
            // once more with a null item, which the type test above skips.
            lvwPoints.SelectedItem = null;
        }
    }
}
