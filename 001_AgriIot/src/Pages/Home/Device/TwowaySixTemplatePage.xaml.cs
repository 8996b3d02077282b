/*
 * Shows one device type as a list of rows built from the API's point readings, and keeps those
 * rows current from "Analog" push messages. On first appearance the page fetches the points and
 * groups them into TwowaySixTypeList rows in a dictionary keyed by device id. It binds the rows to
 * the list and only then subscribes to pushes, so every update finds a filled dictionary. The push
 * handler and both back paths share lock(this) and m_disposed, so no update touches the rows after
 * the page starts leaving. Selecting a row opens that device's detail page.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Serve;
using AgriIot.Api;
using System.Collections.Generic;
using AgriIot.DataLogic;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwowaySixTemplatePage : ContentPage
    {
        /// <summary>
        /// Set once, under lock(this), by whichever back path runs first; after that, later pushes
        /// are ignored and a second back tap does nothing.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Rows keyed by device id; the push handler finds the row to update by model.DeviceId.
        /// </summary>
        private readonly ConcurrentDictionary<int, DataLogic.TwowaySixTypeList> m_dictionary = new ConcurrentDictionary<int, DataLogic.TwowaySixTypeList>();
        /// <summary>
        /// 0 until the first load and subscription finish, then 1 for the page's lifetime.
        /// </summary>
        private int m_dataLoad;

        public TwowaySixTemplatePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;       
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing fires again on return from DeviceInfoPage; this check keeps that return
            // from refetching or subscribing a second time.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, DataLogic.MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Row properties are bound to the list, so the update runs on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                DataLogic.TwowaySixTypeList item;
                                if (m_dictionary.TryGetValue(model.DeviceId, out item))
                                {
                                    // The pushed point is matched against the row's first three
                                    // point ids in turn. A point matching none of them changes no
                                    // value, but UpdateTime is still set.
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = Convert.ToString(model.Value);
                                    }
                                    else if (item.TwoPointId == model.PointId)
                                    {
                                        item.Value2 = Convert.ToString(model.Value);
                                    }
                                    else if (item.ThreePointId == model.PointId)
                                    {
                                        item.Value3 = Convert.ToString(model.Value);
                                    }
                                    item.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception ex)
                            {                                
                                // Any failure while applying the push shows a short network alert
                                // instead of ending the handler.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }                        
                    }
                });
            });
        }


        private async global::System.Threading.Tasks.Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var data = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The spinner is hidden on any response. If the call throws, these lines are
                // skipped and it keeps spinning.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // Only status 0 with a result replaces the rows; any other response leaves the
                // current list as it is.
                if (data.Status == 0 && data.Result != null)
                {
                    var devices = data.Result;
                    m_dictionary.Clear();

                    DataLogic.TwowaySixTypeList item;
                    Api.Models.IotDevicePoint p;
                    // Rows start every third point, and a row's device fields come from its first
                    // point. With 7 points, rows start at 0, 3 and 6. The row at 0 also reads
                    // points 3 to 5 as its fourth to sixth values.
                    for (int i = 0; i < devices.Length; i = i + 3)
                    {
                        p = devices[i];
                        // DevImage is built from the type id, so type 5 gives "dt5.png".
                        item = new DataLogic.TwowaySixTypeList
                        {
                            Id = p.DeviceId,
                            Name = p.DeviceName,
                            DeviceType = p.DeviceType,
                            ComCode = p.DeviceCode,
                            SignalType = p.SignalType,
                            DevImage = "dt" + p.DeviceTypeId.ToString() + ".png",
                            TypeId = p.DeviceTypeId,
                            Value = p.Value,
                            Status = p.DeviceStatus,
                            Unit = p.Unit,
                            PointId = p.Id,
                            PointName = p.Name,
                            UpdateTime = p.UpdateTime,
                            Power = p.DevicePower,
                            Signal = p.DeviceSignal
                        };

                        // Each later point is bounds-checked, so a short final group leaves its
                        // remaining fields at their defaults.
                        if (i + 1 < devices.Length)
                        {
                            var temp = devices[i + 1];
                            item.PointName2 = temp.Name;
                            item.Unit2 = temp.Unit;
                            item.TwoPointId = temp.Id;
                            item.Value2 = temp.Value;
                        }
                        if (i + 2 < devices.Length)
                        {
                            var temp = devices[i + 2];
                            item.PointNames = temp.Name;
                            item.ThreePointId = temp.Id;
                            item.Unit3 = temp.Unit;
                            item.Value3 = temp.Value;
                        }
                        if (i + 3 < devices.Length)
                        {
                            var temp = devices[i + 3];
                            item.PointName4 = temp.Name;
                            item.Value4 = temp.Value;
                        }
                        if (i + 4 < devices.Length)
                        {
                            var temp = devices[i + 4];
                            item.PointName5 = temp.Name;
                            item.Value5 = temp.Value;
                        }
                        if (i + 5 < devices.Length)
                        {
                            var temp = devices[i + 5];
                            item.PointName6 = temp.Name;
                            item.Value6 = temp.Value;
                        }

                        // Dictionary order is not defined, so the start index is kept to restore
                        // API order when binding.
                        item.OrderNo = i;
                        // TryAdd keeps the first row for a device id; a later group with the same
                        // DeviceId is dropped.
                        m_dictionary.TryAdd(item.Id, item);
                    }
                    // Sorting by OrderNo restores the API order. ToList binds a fixed snapshot, so
                    // push updates change existing rows but never add new ones.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(d => d.OrderNo).ToList();
                }
            }
            catch (Exception ex)
            {                
                // A failed fetch or row build shows the alert and leaves the list unchanged.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Serialized with the push handler, so an update cannot run halfway through teardown.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                // Returning true consumes the press, so an already-leaving page does not navigate
                // twice.
                if (m_disposed)
                {
                    return true;
                }
                else
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                }
            }
            // The default handling performs the back navigation.
            return base.OnBackButtonPressed();
        }

        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Any non-row selection skips navigation, and the selection is cleared either way so
            // the same row can be tapped again.
            var item = e.SelectedItem as DataLogic.TwowaySixTypeList;
            if (item != null)
            {
                // Passes the row's name, device id, type id and online flag to the detail page.
                this.Navigation.PushAsync(new DeviceInfoPage(item.Name, item.Id, item.TypeId, item.IsOnline));

            }
            //De-select the row
            lvwPoints.SelectedItem = null;
        }
    }
}
