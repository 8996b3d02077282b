/*
 * Shows the devices of one land plot as two switchable lists, control points and sensor points,
 * and keeps their values current from pushed messages. Each list change or reload refetches every
 * point of the plot. The fetch fills both lists and a point-id dictionary with the same
 * DeviceTypeModel objects, so a pushed Analog or Digital message updates whatever row is on
 * screen. Toggling a control device sends the inverted value and then holds the device in a
 * pending state, counted in m_switchCount. That state ends when a Digital message for the point
 * cancels its token or when the device type's timeout expires. While any switch is pending, back
 * navigation is refused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Pages.Home;
using AgriIot.Pages.Home.ShuifeiJi;
using AgriIot.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDevicesPage : ContentPage, Serve.IDataUpdatable
    {
        /// <summary>
        /// When true, the next OnAppearing reloads the list even after the first load; it is public
        /// so another page can request a refresh through IDataUpdatable.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        List<DeviceBaseModel> m_allControlDeviceLists = new List<DeviceBaseModel>();
        List<DeviceBaseModel> m_allSensorDeviceLists = new List<DeviceBaseModel>();
        /// <summary>
        /// Maps point id to the same model instances held in the two lists, so push updates change
        /// the bound rows directly.
        /// </summary>
        private readonly ConcurrentDictionary<long, DeviceTypeModel> m_dictionary = new ConcurrentDictionary<long, DeviceTypeModel>();

        /// <summary>
        /// 0 until the first successful OnAppearing load, then 1; read and written with volatile
        /// access.
        /// </summary>
        int m_dataLoad = 0;
        LandDataModel m_currentLandModel;
        /// <summary>
        /// Set once the page has started leaving; push handlers check it and do nothing afterwards,
        /// and a second back press is swallowed.
        /// </summary>
        bool m_disposed;
        /// <summary>
        /// Number of switch commands still waiting for confirmation or timeout, capped at 4 by
        /// Switch_Toggled and changed with Interlocked because token callbacks can run on timer
        /// threads.
        /// </summary>
        int m_switchCount = 0;
        PatrolViewModel m_currentBindingViewModel;
        /// <summary>
        /// One token per pending point; cancelling it ends the pending state early.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        public LandDevicesPage(LandDataModel dataModel)
        {
            InitializeComponent();

            m_currentLandModel = dataModel;

            lbl_Title.Text = dataModel.Name;

            // Subscriptions are registered before the view model exists, but their handlers only
            // touch m_dictionary, so the order does not matter.
            AddNotify();

            // The two labels are the segment captions, control devices then monitoring devices,
            // which map to Task_Seg_First and Task_Seg_Second.
            m_currentBindingViewModel = new PatrolViewModel("控制类设备", "监测类设备");
            BindingContext = m_currentBindingViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads on the first appearance and again only when IsDataReUpdate was set, so
            // returning from a detail page does not refetch by default.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                UpdateListView(m_currentBindingViewModel.CurrentSelectTypeId);
                IsDataReUpdate = false;

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while any switch is pending, because the token callbacks
                // still update this page's device models.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    // m_disposed is set after PopAsync starts, and the lock stops a second tap
                    // from popping twice.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("任务正在执行");
                    // Returning true marks the press as handled, so the page stays; the same
                    // happens below when the page is already leaving.
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }

            // Only on the first accepted press does the base handler perform the default back
            // navigation.
            return base.OnBackButtonPressed();
        }

        // 增加消息通知
        private void AddNotify()
        {
            // 模拟量通知
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Messages may arrive on a background thread; model changes are marshalled to the
                // UI thread because the rows are bound to them.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                            return;
                        try
                        {
                            // Points not in the current plot, or not loaded yet, are ignored.
                            if (m_dictionary.TryGetValue(model.PointId, out var device))
                            {
                                device.Value = model.Value;
                                device.UpdateTime = model.Time;
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });

            // 数字量通知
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
                            if (m_dictionary.TryGetValue(model.PointId, out var device))
                            {
                                // Digital values arrive as a non-string type and are stored as
                                // text, like the analog ones.
                                device.Value = model.Value.ToString();
                                device.UpdateTime = model.Time;
                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cancellationToken))
                                {
                                    // A confirmed digital change ends the pending switch early:
                                    // Cancel runs the registered callback at once, which frees the
                                    // slot and clears Switching1.
                                    cancellationToken.Cancel();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        // 通过地块Id，获取地块下的所有设备
        private async Task RequestDevicePointsAsync(string id)
        {
            try
            {
                // Clearing happens before the request, so on an error status or exception both
                // lists and the dictionary stay empty rather than stale.
                m_dictionary.Clear();  // 清除旧的所有数据
                m_allControlDeviceLists.Clear();
                m_allSensorDeviceLists.Clear();

                ArrayResult<IotDevicePoint> result = await ApiClient.GetInstance().GetLandDevicePointsWhereAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        DeviceTypeModel m_dataModel;
                        foreach (var item in result.Result)
                        {
                            m_dataModel = new DeviceTypeModel
                            {
                                Id = item.DeviceId,
                                Name = item.DeviceName,
                                DeviceType = item.DeviceType,
                                ComCode = item.DeviceCode,
                                SignalType = item.SignalType,
                                TypeId = item.DeviceTypeId,
                                Value = item.Value,
                                Status = item.DeviceStatus,
                                Unit = item.Unit,
                                PointId = item.Id,
                                PointName = item.Name,
                                UpdateTime = item.UpdateTime,

                                Power = item.DevicePower,
                                Signal = item.DeviceSignal,
                            };
                            // A repeated point id keeps the first model in the dictionary, but
                            // every item is still added to a list.
                            m_dictionary.TryAdd(m_dataModel.PointId, m_dataModel);

                            // SignalType 0 marks a controllable point; any other value is treated
                            // as a sensor.
                            if (item.SignalType == 0)
                            {
                                m_allControlDeviceLists.Add(m_dataModel);
                            }
                            else
                            {
                                m_allSensorDeviceLists.Add(m_dataModel);
                            }
                        }
                    }
                }
                else
                {
                    // 提示信息
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                // 网络异常
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 切换开关
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not operate devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most 4 switches can be pending at once; the check and the later increment are not
            // atomic together.
            if (Volatile.Read(ref m_switchCount) >= 4)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (sender is AbsoluteLayout absLayout)
            {
                // 判断是否要发请求
                if (absLayout.BindingContext is DeviceTypeModel device)
                {
                    if (device.IsOnline)
                    {
                        // A device still waiting on an earlier command cannot be switched again.
                        if (device.Switching1)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the opposite of the current state: a device that reads on gets
                        // "0", one that reads off gets "1".
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(device.PointId, device.BooleanValue ? "0" : "1");

                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            device.Switching1 = true;

                            int timeout = DefineDeviceTypes.GetTimeoutLen(device.TypeId);
                            // The timeout is in seconds; for example, a type timeout of 10 gives a
                            // token that cancels itself after 10000 ms.
                            var cancellationToken = new CancellationTokenSource(timeout * 1000);
                            m_tokenSources.TryAdd(device.PointId, cancellationToken);
                            // This callback runs once, on either timeout or an early Cancel, and
                            // undoes the increment and the Switching1 flag set above.
                            cancellationToken.Token.Register(() =>
                            {
                                m_tokenSources.TryRemove(device.PointId, out _);
                                Interlocked.Decrement(ref m_switchCount);
                                // The callback may run on a timer thread, so the bound flag is
                                // reset on the UI thread.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => device.Switching1 = false);
                            });
                        }
                        else
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("网络错误");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
        }

        private void collect_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.FirstOrDefault() is ConditionName condition)
            {
                if (BindingContext is PatrolViewModel viewModel)
                {
                    // The selected item's Id is cast straight to the segment enum, so condition
                    // ids must match Task_Condition_TypeEnum values.
                    viewModel.ChangeCollectionStatus((Task_Condition_TypeEnum)condition.Id);
                    UpdateListView(viewModel.CurrentSelectTypeId);
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers do not wait; overlapping calls can interleave their
        /// fetches into the same shared lists.
        /// </summary>
        private async void UpdateListView(Task_Condition_TypeEnum taskType)
        {
            switch (taskType)
            {
                case Task_Condition_TypeEnum.Task_Seg_First:
                    await RequestDevicePointsAsync(m_currentLandModel.Id);
                    // ToList gives the view its own copy, so the next fetch clearing the shared
                    // lists does not empty the shown rows.
                    lvw_devices.ItemsSource = m_allControlDeviceLists.ToList();
                    // Each row is given 50 units of height; for example, 3 control devices make
                    // the list 150 high.
                    lvw_devices.HeightRequest = m_allControlDeviceLists.Count * 50;
                    break;
                case Task_Condition_TypeEnum.Task_Seg_Second:
                    await RequestDevicePointsAsync(m_currentLandModel.Id);
                    lvw_devices.ItemsSource = m_allSensorDeviceLists.ToList();
                    lvw_devices.HeightRequest = m_allSensorDeviceLists.Count * 50;
                    break;
                default:
                    break;
            }
        }

        private void ListDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceTypeModel device)
            {
                // Device codes starting with "05" open the water-fertilizer machine control page;
                // every other point opens its history.
                if (device.ComCode.StartsWith("05"))
                {
                    // 水肥机
                    Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id, device.IsOnline));
                }
                else
                {
                    Navigation.PushAsync(new HistoricalDataPage(device.PointId, device.PointName, device.Unit));
                }
            }

            // Clearing the selection lets the same row be tapped again; the extra event this
            // raises has a null item and is skipped by the type check above.
            lvw_devices.SelectedItem = null;
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            if (m_currentLandModel == null)
            {
                return;// 当前没有地块
            }

            // The page passes itself, so the info page can set IsDataReUpdate and get a reload
            // when this page reappears.
            Navigation.PushAsync(new LandsInfoPage(m_currentLandModel.Id, this));
        }
    }
}
