/*
 * Shows the devices of one type, each as a row with up to three measurement points. On first
 * appearance it loads the points from the API, groups every three consecutive points into one row,
 * stores the rows in a dictionary keyed by device id, and binds them to the list view. After
 * loading, it subscribes to "Analog" messages from LoginPage and writes pushed values into the
 * matching row on the main thread. Both back paths unsubscribe and set the disposed flag under the
 * same lock, so pushes that arrive later are ignored.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages;
using AgriIot.Pages.Home;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 三点控制的类型模板页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeControlTemplatePage : ContentPage
    {
        /// <summary>
        /// Set once by whichever back path runs first. It is checked under lock(this) so that
        /// unsubscribing happens only once and queued pushes do nothing afterwards.
        /// </summary>
        private bool m_disposed;

        private readonly int m_typeId;

        /// <summary>
        /// 0 until the first load and subscription have finished, then 1. Later appearances, such
        /// as returning from DeviceInfoPage, neither reload nor subscribe again.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 设备集合
        /// </summary>
        private readonly ConcurrentDictionary<int, ThreeDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, ThreeDeviceTypeList>();

        /// <summary>
        /// 构造函数 
        /// </summary>
        /// <param name="name">类型名称</param>
        /// <param name="typeId">类型id</param>
        public ThreeControlTemplatePage(string name, int typeId)
        {
            InitializeComponent();

            m_typeId = typeId;
            lblTitle.Text = name;
        }

        /// <summary>
        /// 页面显示触发
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);

                // Subscribing after the dictionary is filled lets incoming pushes find the loaded
                // rows.
                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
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
                                // Pushes for device ids that are not in the dictionary are
                                // dropped.
                                if (m_dictionary.TryGetValue(model.DeviceId, out ThreeDeviceTypeList device))
                                {
                                    if (device.PointId == model.PointId)
                                    {
                                        device.Value = Convert.ToString(model.Value);
                                    }
                                    else if (device.TwoPointId == model.PointId)
                                    {
                                        device.Value2 = Convert.ToString(model.Value);
                                    }
                                    else if (device.ThreePointId == model.PointId)
                                    {
                                        device.Value3 = Convert.ToString(model.Value);
                                    }
                                    // UpdateTime is set for any known device, even when the pushed
                                    // point id matches none of its three points.
                                    device.UpdateTime = model.Time;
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
        /// 请求设备类型的所有设备
        /// </summary>
        /// <returns></returns>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden whenever the request returns, whether it succeeded or
                // not. It stays running only if the call throws.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // Only Status 0 with a non-null Result replaces the rows. Any other reply leaves
                // the current list unchanged.
                if (result.Status == 0 && result.Result != null)
                {
                    m_dictionary.Clear();
                    var points = result.Result;
                    // Each triple of points forms one row, and the device fields come from the
                    // first point. For example, 7 points give rows at i = 0, 3 and 6. The last row
                    // gets only its first point, so its second and third ids and values stay at
                    // their defaults.
                    for (int i = 0; i < points.Length; i += 3)
                    {
                        var item = points[i];
                        var data = new ThreeDeviceTypeList
                        {
                            Id = item.DeviceId,
                            Name = item.DeviceName,
                            DeviceType = item.DeviceType,
                            ComCode = item.DeviceCode,
                            SignalType = item.SignalType,
                            DevImage = $"dt{item.DeviceTypeId}.png",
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
                            var item2 = points[i + 1];
                            data.PointName2 = item2.Name;
                            data.Unit2 = item2.Unit;
                            data.TwoPointId = item2.Id;
                            data.Value2 = item2.Value;
                            data.TwoUpdateTime = item2.UpdateTime;
                        }
                        if (i + 2 < points.Length)
                        {
                            var item3 = points[i + 2];
                            data.PointNames = item3.Name;
                            data.ThreePointId = item3.Id;
                            data.Unit3 = item3.Unit;
                            data.Value3 = item3.Value;
                            data.ThreeUpdateTime = item3.UpdateTime;
                        }
                        // Dictionary enumeration order is not defined. The indices 0, 3, 6 are
                        // used for sorting so the list keeps the API's order.
                        data.OrderNo = i;
                        // If a later triple has a DeviceId that is already present, TryAdd skips
                        // it and keeps the first row.
                        m_dictionary.TryAdd(data.Id, data);
                    }

                    // The list holds the same objects as the dictionary, so push handlers change
                    // the rows that are bound to the view.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Unsubscribes before leaving, and the disposed check makes repeated taps do nothing.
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
        /// The first press unsubscribes and returns the default back handling. After disposal it
        /// returns true, which consumes the press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");

                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }

            return true;
        }

        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ThreeDeviceTypeList model)
            {
                Navigation.PushAsync(new DeviceInfoPage(model.Name, model.Id, model.TypeId, model.IsOnline));
            }
            // Clearing the selection lets the same row be tapped again. This raises ItemSelected
            // with null, which the type check ignores.
            lvwPoints.SelectedItem = null;
        }
    }
}
