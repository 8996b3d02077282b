/*
 * Shows the points of one device type in a list and keeps their readings current from pushed
 * messages. On first appearance the page loads the points once from ApiClient into a dictionary
 * keyed by device Id. It binds the list sorted by load order, then subscribes to "Analog" messages
 * sent by LoginPage. Each push writes the new value and time into the matching row object. Leaving
 * through the back button or the hardware back key unsubscribes and sets m_disposed, which the
 * push handler checks under the same lock before touching any row.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages;
using AgriIot.Pages.Home;
using AgriIot.Serve;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CJTypeDevicePage : ContentPage
    {
        /// <summary>
        /// 是否销毁当前界面
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 集控器类型Id
        /// </summary>
        private readonly int m_typeId;
        /// <summary>
        /// 设备点数据集合
        /// </summary>
        private readonly ConcurrentDictionary<int, DeviceTypeModel> m_dictionary = new ConcurrentDictionary<int, DeviceTypeModel>();
        /// <summary>
        /// 数据加载标记,默认为FALSE, 第一次加载完毕会设为TRUE,避免重复加载数据
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// 集控器类型设备信息界面构造函数
        /// </summary>
        public CJTypeDevicePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 集控器类型设备信息界面构造函数
        /// </summary>
        /// <param name="name">类型名称</param>
        /// <param name="typeId">类型Id</param>
        public CJTypeDevicePage(string name, int typeId)
        {
            InitializeComponent();
            // The Id is used for the first load in OnAppearing; the parameterless constructor
            // leaves it at zero.
            this.m_typeId = typeId;
            this.lblTitle.Text = name;
        }
      
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set only after the request and subscription finish, so later
            // appearances, such as returning from DeviceInfoPage, neither reload the list nor
            // subscribe again.
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0)
            {
                //请求数据
                await RequestDeviceTypeData(this.m_typeId);
                //添加推送
                AddNotify();
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 订阅模拟量主题
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Rows are bound to the list, so edits are made on the main thread; the lock and
                // m_disposed check stop updates once the page has unsubscribed.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                if (this.m_dictionary.TryGetValue(model.DeviceId, out var value))
                                {
                                    // Each device keeps only one point in the dictionary, so a
                                    // push for any other point of the same device is ignored.
                                    if (value.PointId == model.PointId)
                                    {
                                        value.Value = model.Value;
                                        value.UpdateTime = model.Time;
                                    }
                                }
                               
                            }
                            catch (Exception e)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="typeId">集控器类型Id</param>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden once a response arrives, whatever its status; if the
                // call throws, it keeps running.
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;

                if (result.Status == 0 && result.Result != null)
                {
                    var points = result.Result;
                    this.m_dictionary.Clear();

                    var orderNo = 1;

                    foreach (var point in points)
                    {
                        DeviceTypeModel item = new DeviceTypeModel()
                        {
                            Id = point.DeviceId, Name = point.DeviceName, DeviceType = point.DeviceType, ComCode = point.DeviceCode,
                            SignalType = point.SignalType, TypeId = point.DeviceTypeId, Value = point.Value, Status = point.DeviceStatus, Unit = point.Unit,
                            PointId = point.Id, PointName = point.Name, UpdateTime = point.UpdateTime, Power = point.DevicePower, Signal = point.DeviceSignal
                        };

                        item.OrderNo = orderNo++;
                        // TryAdd keeps only the first point per device Id and drops later ones.
                        // For example, points 7 and 8 of device 3 leave only point 7 in the list.
                        this.m_dictionary.TryAdd(item.Id, item);
                    }

                    // Dictionary values have no defined order, so sorting by OrderNo restores the
                    // response order. The list holds the same objects as the dictionary, so pushed
                    // updates reach the shown rows.
                    this.lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList(); ;
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    //取消订阅
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    Navigation.PopAsync();
                    // Setting the flag under the lock makes a repeated tap skip the unsubscribe
                    // and a second pop.
                    this.m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    //取消订阅
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    this.m_disposed = true;
                }
                else
                {
                    // Returning true consumes the key, so once the page is disposed a further
                    // press does not navigate again.
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 列表项选择事件
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceTypeModel device = e.SelectedItem as DeviceTypeModel;
            if (device != null)
            {
                bool isCanControl = false;
                // Only a device status of 0 opens DeviceInfoPage with isCanControl true; any other
                // value passes false.
                if (device.Status == 0)
                {
                    isCanControl = true;
                }

                Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, isCanControl));
            }
        
            // Clearing the selection lets the same row be tapped again; the ItemSelected this
            // raises has a null item and is skipped by the check above.
            this.lvwPoints.SelectedItem = null;
        }
    }
}
