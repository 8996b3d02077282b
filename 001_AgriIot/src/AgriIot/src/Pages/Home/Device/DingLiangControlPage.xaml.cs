/*
 * Shows every quantitative-irrigation device of one device type as a list and lets the user switch
 * each one, change its run mode and set its quantity. On first appearance it fetches the type's
 * control points and folds each run of four points into one DingLiangTypeList row, kept in
 * m_devices by device Id. Pushed "Analog" and "Digital" messages then update those rows in place
 * on the main thread. A switch command counts toward m_switchCount and parks a
 * CancellationTokenSource in m_tokenSources under its point Id. A matching digital push or a 25
 * second timeout ends the wait, and leaving the page is refused while any command is still
 * pending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// 定量灌溉设备控制类.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DingLiangControlPage : ContentPage
    {
        /// <summary>
        /// 设备类型ID.
        /// </summary>
        private readonly int m_typeId;

        /// <summary>
        /// 数据更新.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 是否已释放资源.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 设备数据.
        /// </summary>
        private readonly ConcurrentDictionary<long, DingLiangTypeList> m_devices = new ConcurrentDictionary<long, DingLiangTypeList>();

        /// <summary>
        /// 控制点管理.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        /// <summary>
        /// 当前选择设备.
        /// </summary>
        private DingLiangTypeList m_selectDevice;

        /// <summary>
        /// 控制点数.
        /// </summary>
        private int m_switchCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="DingLiangControlPage"/> class.
        /// 构建函数.
        /// </summary>
        /// <param name="name">类型名称.</param>
        /// <param name="deviceTypeId">设备类型.</param>
        public DingLiangControlPage(string name, int deviceTypeId)
        {
            this.InitializeComponent();
            // Gives the pop-up's backdrop a black fill at 0.7 alpha, so the list stays faintly
            // visible behind it.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            this.m_typeId = deviceTypeId;
            this.lblTitle.Text = name;
        }

        /// <summary>
        /// 窗口显示事件.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // m_dataLoad is 0 only until the first load finishes. Later appearances, such as
            // coming back from DeviceInfoPage, keep the current rows and add no second set of
            // subscriptions.
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0)
            {
                // The rows must exist before the handlers are added, because every handler looks
                // the device up in m_devices and drops messages for unknown devices.
                await this.RequestDeviceTypeData(this.m_typeId);

                this.AddNotify();
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 增加通知，用于模拟量、数字量控制点位的更新.
        /// </summary>
        private void AddNotify()
        {
            // 模拟量、数字量控制点数据更新，收到信息更新UI
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Messages can arrive on any thread, and the rows are bound to the list, so every
                // change is marshalled to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // m_disposed is set by the back handlers, so messages that were queued
                        // after the user left the page change nothing.
                        if (!this.m_disposed)
                        {
                            try
                            {
                                if (this.m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList config))
                                {
                                    // The fourth point of a group carries the set quantity, shown
                                    // as the value followed by the second point's unit. The second
                                    // point carries the accumulated flow.
                                    if (config.Param2Point == model.PointId)
                                    {
                                        config.Param2 = model.Value + config.Unit2;
                                    }
                                    else if (config.TwoPointId == model.PointId)
                                    {
                                        config.Value2 = model.Value;
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });

            // 模拟量、数字量控制点数据更新，收到信息更新UI
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                if (this.m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList config))
                                {
                                    // The first point is the on/off state. A change to it also
                                    // triggers a fresh read of the accumulated flow.
                                    if (config.PointId == model.PointId)
                                    {
                                        config.Value = model.Value.ToString();
                                        this.RequestPointValue(config);
                                    }
                                    else if (config.Param1Point == model.PointId)
                                    {
                                        // The third point holds the run mode as a number, and
                                        // GetModelByValue turns it into display text.
                                        config.Param1 = this.GetModelByValue(model.Value.ToString());
                                    }

                                    // Any digital message for a known device clears the
                                    // "operating" flag, even one for an unrelated point.
                                    config.UpdateTime = model.Time;
                                    config.SwitchDianCi = false;
                                    // Cancelling the token runs the callback registered in
                                    // Switch_Toggled. That callback removes the entry and gives
                                    // the slot back to m_switchCount.
                                    if (this.m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource source))
                                    {
                                        source.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 更新累计流量.
        /// </summary>
        /// <param name="dingliang">定量灌溉信息.</param>
        /// <returns>任务.</returns>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                // Reads the current value of the second point (accumulated flow) and writes it
                // straight into the row's Value2.
                var response = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        var result = response.Result;
                        dingliang.Value2 = result;
                    }
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 请求设备信息数据.
        /// </summary>
        /// <param name="typeId">设备类型.</param>
        /// <returns>任务.</returns>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var response = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The loading indicator is hidden as soon as the request returns, whatever the
                // status.
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        var result = response.Result;
                        // Clearing first means a reload never leaves rows from an earlier result
                        // behind.
                        this.m_devices.Clear();
                        DingLiangTypeList device;
                        IotDevicePoint point;
                        // Points come in groups of four per device: state, flow, mode, quantity.
                        // With 10 points, rows start at indices 0, 4 and 8. The row at 8 gets
                        // point 9 as its flow point, and its mode and quantity fields stay unset.
                        for (int index = 0; index < result.Length; index += 4)
                        {
                            // The identity, status, power and signal of the row all come from the
                            // first point of the group.
                            point = result[index];
                            device = new DingLiangTypeList
                            {
                                Id = point.DeviceId,
                                Name = point.DeviceName,
                                DeviceType = point.DeviceType,
                                ComCode = point.DeviceCode,
                                SignalType = point.SignalType,
                                DevImage = "dt" + point.DeviceTypeId + ".png",
                                TypeId = point.DeviceTypeId,
                                Value = point.Value,
                                Status = point.DeviceStatus,
                                Unit = point.Unit,
                                PointId = point.Id,
                                PointName = point.Name,
                                UpdateTime = point.UpdateTime,
                                Power = point.DevicePower,
                                Signal = point.DeviceSignal
                            };
                            if (index + 1 < result.Length)
                            {
                                var point2 = result[index + 1];
                                device.TwoPointId = point2.Id;
                                device.PointName2 = point2.Name;
                                device.Unit2 = point2.Unit;
                                device.Value2 = point2.Value;
                            }

                            if (index + 2 < result.Length)
                            {
                                var point3 = result[index + 2];
                                device.Param1Point = point3.Id;
                                device.Param1 = this.GetModelByValue(point3.Value);
                            }

                            if (index + 3 < result.Length)
                            {
                                var point4 = result[index + 3];
                                device.Param2Point = point4.Id;
                                device.Param2 = point4.Value + device.Unit2;
                            }

                            // OrderNo keeps the server order (0, 4, 8, …), because the values of a
                            // ConcurrentDictionary come back in no fixed order.
                            device.OrderNo = index;

                            // If two groups carry the same device Id, only the first is kept.
                            this.m_devices.TryAdd(device.Id, device);
                        }

                        // The list is given an ordered copy, not the dictionary itself. Later
                        // changes reach the screen through the row objects, not through this
                        // collection.
                        this.lvwPoints.ItemsSource = this.m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取设备运行模式.
        /// </summary>
        /// <param name="param1">设备运行模式参数.</param>
        /// <returns>运行模式.</returns>
        private string GetModelByValue(string param1)
        {
            // Defaults to "标准模式". Null, empty and unparsable text stay standard; only the integer
            // 1 gives "定量模式". So "1" gives 定量模式, while "2" or "abc" give 标准模式.
            var model = "标准模式";
            if (string.IsNullOrEmpty(param1))
            {
                return model;
            }

            if (int.TryParse(param1, out int value) && value == 1)
            {
                model = "定量模式";
            }

            return model;
        }

        /// <summary>
        /// 返回键响应函数.
        /// </summary>
        /// <param name="sender">发送对象.</param>
        /// <param name="e">系统参数.</param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The user cannot leave while a switch command is waiting for its confirmation or
                // timeout, because those waits run against this page.
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    return;
                }

                // The m_disposed check keeps a repeated tap from popping the navigation stack a
                // second time.
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    this.Navigation.PopAsync();
                    // Setting m_disposed makes later message handlers and pending token callbacks
                    // skip their work.
                    this.m_disposed = true;
                }
            }
        }

        /// <summary>
        /// OnBackButtonPressed 响应函数.
        /// </summary>
        /// <returns>处理标志.</returns>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays open
                    // while commands are pending.
                    return true;
                }

                if (this.m_disposed)
                {
                    // The page is already leaving, so the press is swallowed here and not passed
                    // to the base.
                    return true;
                }

                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                this.m_disposed = true;
            }

            // Only on this path does the base class handle the press normally.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 控制点信息选择响应函数.
        /// </summary>
        /// <param name="sender">发送对象.</param>
        /// <param name="e">系统参数.</param>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList item)
            {
                // Opens the detail page of the device that was tapped.
                this.Navigation.PushAsync(new DeviceInfoPage(item.Name, item.Id, item.TypeId, item.IsOnline));
            }

            // Clearing the selection lets the same row be tapped again. The ItemSelected event
            // that this raises carries null, and the type check above ignores it.
            this.lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// 控制点位数字量控制开关事件.
        /// </summary>
        /// <param name="sender">发送对象.</param>
        /// <param name="e">系统参数.</param>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not switch devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most four switch commands may be waiting at once; m_switchCount is the number
            // still waiting.
            if (this.m_switchCount < 4)
            {
                if (sender is AbsoluteLayout view && view.BindingContext is DingLiangTypeList point)
                {
                    if (point.IsOnline)
                    {
                        // A row whose previous command is still unconfirmed cannot be switched
                        // again.
                        if (point.SwitchDianCi)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // Sends the opposite of the current state: "0" when the row is on, "1"
                        // when it is off. The row's Value is left as it is until a digital push
                        // confirms the change.
                        var message = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (message.Status == 0)
                        {
                            // The counter and the flag change only after the server accepts the
                            // command. A rejected or failed command leaves nothing to clean up.
                            Interlocked.Increment(ref this.m_switchCount);
                            point.SwitchDianCi = true;

                            // 继续请求及取消
                            var token = new CancellationTokenSource(25000);
                            this.m_tokenSources.TryAdd(point.PointId, token);
                            // This callback runs once, on timeout or on cancellation from the
                            // Digital handler. It frees the slot and clears the "operating" flag
                            // on the main thread. It does nothing once the page is disposed.
                            token.Token.Register(() =>
                            {
                                if (!this.m_disposed)
                                {
                                    this.m_tokenSources.TryRemove(point.PointId, out CancellationTokenSource source);
                                    Interlocked.Decrement(ref this.m_switchCount);
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.SwitchDianCi = false);
                                }
                            });
                        }
                    }
                    else
                    {
                        await this.DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// 控制点修改运行模式响应函数.
        /// </summary>
        /// <param name="sender">发送对象.</param>
        /// <param name="e">系统参数.</param>
        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid && grid.BindingContext is DingLiangTypeList model)
            {
                // The mode and quantity can only be changed while the device is off.
                if (model.BooleanValue)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                // The pop-up is opened before the device is remembered. ConfirmButton_Clicked
                // reads m_selectDevice later, when the user confirms.
                this.ShowPopViews(true);

                this.m_selectDevice = model;
            }
        }

        /// <summary>
        /// 请求设备灌溉任务.
        /// </summary>
        /// <param name="model">设备信息.</param>
        /// <param name="status">定量启用状态.</param>
        /// <param name="param1">定量值.</param>
        /// <param name="param2">定时时间.</param>
        /// <returns>任务.</returns>
        private async Task RequestAutoTask(DingLiangTypeList model, int status, float param1, float param2)
        {
            try
            {
                // Sends the device Id, the on/off status and the quantity. The timed parameter and
                // the final argument are both passed as 0.
                var response = await ApiClient.GetInstance().PutDeviceAutoTask(model.Id, status, param1, param2, 0f);
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;
                if (response.Status == 0)
                {
                    // Forgetting the device after success makes a second confirm report "请选择设备"
                    // until another row is tapped.
                    this.m_selectDevice = null;
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 背景窗口事件.
        /// </summary>
        /// <param name="sender">发送对象.</param>
        /// <param name="e">系统参数.</param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the dimmed backdrop closes the pop-up and leaves m_selectDevice as it was.
            this.ShowPopViews(false);
        }

        /// <summary>
        /// 确定按钮事件响应函数.
        /// </summary>
        /// <param name="sender">发送对象.</param>
        /// <param name="e">系统参数.</param>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // The pop-up closes before the input is checked, so invalid input closes it as well.
            this.ShowPopViews(false);
            var value = this.entry_dl.Text;
            float val;
            // Empty text counts as 0. Other text must pass BitUtils.IsNumeric before it is
            // converted.
            if (string.IsNullOrEmpty(value) || BitUtils.IsNumeric(value))
            {
                val = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value);
                // 0 is accepted, and so is anything from 0.1 to 1000. For example, "0.05" and
                // "1000.5" are rejected, while "0", "0.1" and "1000" pass.
                if ((val != 0 && val < 0.1) || val > 1000)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                return;
            }

            if (this.m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            // The switch in the pop-up decides the status: 1 when on, 0 when off.
            var status = this.sw_tog.IsToggled ? 1 : 0;

            await this.RequestAutoTask(this.m_selectDevice, status, val, 0);
        }

        /// <summary>
        /// 显示/隐藏弹出框.
        /// </summary>
        /// <param name="bshow">标记.</param>
        private void ShowPopViews(bool bshow)
        {
            this.bgStack.IsVisible = bshow;
            this.groupStack.IsVisible = bshow;
            this.groupView.IsVisible = bshow;
            if (bshow)
            {
                // Each time the pop-up opens it is reset to "enabled" with a quantity of "0", so
                // earlier input is not carried over.
                this.sw_tog.IsToggled = true;
                this.entry_dl.Text = "0";
            }
            else
            {
                // Hiding the keyboard on close keeps it from staying up over the list after the
                // entry disappears.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
    }
}
