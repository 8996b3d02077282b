/*
 * Loads the points of one device type, groups consecutive points into one list row per device, and
 * keeps those rows current from the "Analog" and "Digital" messages that LoginPage sends through
 * MessagingCenter. Toggling a row's switch writes the opposite value to its switch point and marks
 * the device busy until a digital push for that point arrives or 25 seconds pass. m_switchCount
 * counts these pending writes, capped at 4, and leaving the page is refused while any are pending.
 * A popup collects lower and upper humidity limits and sends them as an automatic task for the
 * chosen device. The push handlers and both back paths share m_devices, m_tokenSources and
 * m_disposed under lock(this).
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Concurrent;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DampControlTemplatePage : ContentPage
    {
        /// <summary>
        /// Set once when navigation away begins; push handlers check it under the lock so they stop
        /// touching rows, and the back paths check it so unsubscribing runs only once.
        /// </summary>
        private bool m_disposed = false;     //标记：是否dispose
        /// <summary>
        /// Selects which points are requested and, when it is 56, widens each device's point group
        /// from 5 to 6.
        /// </summary>
        private readonly int m_typeId;
        /// <summary>
        /// 0 until the first load completes; OnAppearing loads only while it is 0, so coming back
        /// from DeviceInfoPage neither reloads nor subscribes twice.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Number of switch writes awaiting confirmation; changed with Interlocked because the
        /// decrement runs in a cancellation callback, which may run on a timer thread.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// Row chosen through the modify area; ConfirmButton_Clicked sends the auto task for this
        /// device.
        /// </summary>
        private DingLiangTypeList m_selectDevice;
        /// <summary>
        /// One row per device, keyed by device id.
        /// </summary>
        private readonly ConcurrentDictionary<long, DingLiangTypeList> m_devices = new ConcurrentDictionary<long, DingLiangTypeList>();
        /// <summary>
        /// One source per pending switch write, keyed by the switch point id so a digital push for
        /// that point can find and cancel it.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        public DampControlTemplatePage(string name, int deviceTypeId)
        {
            InitializeComponent();

            // Semi-transparent black backdrop (alpha 0.7) shown behind the popup.
            bgStack.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);

            m_typeId = deviceTypeId;
            lblTitle.Text = name;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // CompareExchange with 0 and 0 only reads the flag atomically, without changing it.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                // RequestDeviceTypeData catches its own errors, so the flag is set even when the
                // load fails and a later appearance does not retry.
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // 设备模拟量推送
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Bound row properties are changed on the UI thread; the lock keeps this from
                // overlapping with the back handlers setting m_disposed.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed) return;
                        try
                        {
                            DingLiangTypeList dingliang;
                            // Pushes for devices not on this page are ignored. The point id picks
                            // the field: auto-open threshold, auto-close threshold or second
                            // reading. A push for Param2Point with value "60" and Unit2 "%" sets
                            // Param2 to "60%".
                            if (m_devices.TryGetValue(model.DeviceId, out dingliang))
                            {
                                if (dingliang.Param2Point == model.PointId)
                                {
                                    dingliang.Param2 = model.Value + dingliang.Unit2;
                                }
                                else if (dingliang.Param3Point == model.PointId)
                                {
                                    dingliang.Param3 = model.Value + dingliang.Unit2;
                                }
                                else if (dingliang.TwoPointId == model.PointId)
                                {
                                    dingliang.Value2 = model.Value;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });

            // 设备数字量推送
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed) return;
                        try
                        {
                            DingLiangTypeList dingliang;
                            if (m_devices.TryGetValue(model.DeviceId, out dingliang))
                            {
                                // The point id picks the switch state, the mode (converted to its
                                // label) or the third reading.
                                if (dingliang.PointId == model.PointId)
                                {
                                    dingliang.Value = model.Value.ToString();
                                }
                                else if (dingliang.Param1Point == model.PointId)
                                {
                                    dingliang.Param1 = GetModelByValue(model.Value.ToString());
                                }
                                else if (dingliang.PointId3 == model.PointId)
                                {
                                    dingliang.Value3 = model.Value.ToString();
                                }
                                // Runs for any push of a known device, even one whose point
                                // matched none of the fields above, and clears the busy flag.
                                dingliang.UpdateTime = model.Time;
                                dingliang.SwitchDianCi = false;
                                // 开关点次任务
                                CancellationTokenSource source;
                                // Cancel runs the callback registered in Switch_Toggled
                                // synchronously, which removes this source and decrements
                                // m_switchCount, ending the pending state before the 25-second
                                // timeout.
                                if (m_tokenSources.TryGetValue(model.PointId, out source))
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
                });
            });
        }

        /// <summary>
        /// Reads the second point's current value and stores it with the unit in Value2; status 0
        /// is success, -10 shows an alert, and any other status is ignored.
        /// </summary>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                switch (result.Status)
                {
                    case 0:
                        if (result.Result != null)
                        {
                            var value = result.Result;
                            dingliang.Value2 = value + dingliang.Unit;
                        }
                        break;
                    case -10:
                        DependencyService.Get<IMessage>().ShortAlert("网络异常");
                        break;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Receives the type's points as one flat array; the loading indicator is hidden as soon as
        /// the call returns, whatever the status.
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                switch (result.Status)
                {
                    case 0:
                        if (result.Result != null)
                        {
                            var deviceList = result.Result;

                            // Cleared first so a repeated load rebuilds the rows from scratch.
                            m_devices.Clear();
                            // Points arrive in consecutive groups per device. With a stride of 5
                            // and 10 points, rows are built from indexes 0–4 and 5–9. The group's
                            // first point supplies the device identity and the switch point. A
                            // short trailing group leaves its missing fields unset because of the
                            // bounds checks below.
                            for (var i = 0; i < deviceList.Length; i += (m_typeId == 56 ? 6 : 5))
                            {
                                var point1 = deviceList[i];
                                var dingLiang = new DingLiangTypeList
                                {
                                    Id = point1.DeviceId,
                                    Name = point1.DeviceName,
                                    DeviceType = point1.DeviceType,
                                    ComCode = point1.DeviceCode,
                                    SignalType = point1.SignalType,
                                    DevImage = "dt" + point1.DeviceTypeId + ".png",
                                    TypeId = point1.DeviceTypeId,
                                    Value = point1.Value,
                                    Status = point1.DeviceStatus,
                                    Unit = point1.Unit,
                                    PointId = point1.Id,
                                    PointName = point1.Name,
                                    UpdateTime = point1.UpdateTime,
                                    Power = point1.DevicePower,
                                    Signal = point1.DeviceSignal,
                                };
                                // Second position: a reading whose unit is also appended to both
                                // thresholds.
                                if (i + 1 < deviceList.Length)
                                {
                                    var point2 = deviceList[i + 1];
                                    dingLiang.TwoPointId = point2.Id;
                                    dingLiang.PointName2 = point2.Name;
                                    dingLiang.Unit2 = point2.Unit;
                                    dingLiang.Value2 = point2.Value;
                                }
                                // 模式
                                if (i + 2 < deviceList.Length)
                                {
                                    // Third position: the mode point, stored as a label.
                                    var point3 = deviceList[i + 2];
                                    dingLiang.Param1Point = point3.Id;
                                    dingLiang.Param1 = GetModelByValue(point3.Value);
                                }
                                // 自动打开
                                if (i + 3 < deviceList.Length)
                                {
                                    // Fourth and fifth positions: the auto-open and auto-close
                                    // thresholds, each stored with Unit2 appended.
                                    var point4 = deviceList[i + 3];
                                    dingLiang.Param2Point = point4.Id;
                                    dingLiang.Param2 = point4.Value + dingLiang.Unit2;
                                }
                                // 自动关闭
                                if (i + 4 < deviceList.Length)
                                {
                                    var point5 = deviceList[i + 4];
                                    dingLiang.Param3Point = point5.Id;
                                    dingLiang.Param3 = point5.Value + dingLiang.Unit2;
                                }
                                // A sixth position exists only for type 56 and holds a third
                                // reading.
                                if (m_typeId == 56 && i + 5 < deviceList.Length)
                                {
                                    var point6 = deviceList[i + 5];
                                    dingLiang.PointId3 = point6.Id;
                                    dingLiang.Unit3 = point6.Unit;
                                    dingLiang.Value3 = point6.Value;
                                }

                                // The group's start index (0, 5, 10…) lets the rows keep the
                                // server's order when the dictionary values are sorted below.
                                dingLiang.OrderNo = i;
                                // If two groups share a device id, the first is kept and the later
                                // one is dropped.
                                m_devices.TryAdd(dingLiang.Id, dingLiang);
                            }
                            // Sized to fit every row, so the list shows all devices without
                            // scrolling on its own.
                            lvwPoints.HeightRequest = m_devices.Count * lvwPoints.RowHeight;
                            lvwPoints.ItemsSource = m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        }
                        break;
                    case -10:
                        DependencyService.Get<IMessage>().ShortAlert("网络异常");
                        break;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //标准（0）和 联动（1） 模式
        private string GetModelByValue(string param1)
        {
            // Only a value that parses to 1 gives "联动模式"; "0", "abc", null and empty all give
            // "标准模式".
            var model = "标准模式";
            if (string.IsNullOrEmpty(param1)) return model;

            int value;
            if (int.TryParse(param1, out value))
            {
                if (value == 1)
                {
                    model = "联动模式";
                }
            }
            return model;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while switch writes await confirmation, so their callbacks
                // never touch a page that has been left.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (m_disposed) return;

                // Unsubscribing before popping stops new pushes from queuing work for this page.
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                Navigation.PopAsync();

                m_disposed = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                // Returning true consumes the press, so a second back press after disposal does
                // nothing.
                if (m_disposed) return true;

                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                m_disposed = true;
            }
            // The base implementation performs the actual back navigation.
            return base.OnBackButtonPressed();
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList device)
            {
                var isOnline = false;
                // Status 0 is passed to the detail page as online.
                if (device.Status == 0)
                {
                    isOnline = true;
                }
                Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, isOnline));
            }
            // Clearing the selection lets the same row fire again when tapped a second time.
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose level is above 3 may not switch devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most 4 switch writes may be pending at once; the count rises only after a write
            // succeeds.
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            // The tapped AbsoluteLayout carries the row as its BindingContext.
            if (sender is AbsoluteLayout instance)
            {
                var binding = instance.BindingContext;
                if (binding is DingLiangTypeList device)
                {
                    if (device.IsOnline)
                    {
                        // A device already waiting for confirmation cannot be switched again.
                        if (device.SwitchDianCi)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // Writes the opposite of the current state: "0" when BooleanValue is true,
                        // "1" when it is false.
                        var result = await ApiClient.GetInstance().SetPointValueAsync(device.PointId, device.BooleanValue ? "0" : "1");
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            device.SwitchDianCi = true;
                            // The source cancels itself after 25 seconds, so the pending state
                            // ends even if no confirming push arrives.
                            var source = new CancellationTokenSource(25 * 1000);
                            m_tokenSources.TryAdd(device.PointId, source);
                            // Fires on the timeout or on a digital push for this point; it undoes
                            // the bookkeeping and resets the busy flag on the main thread.
                            source.Token.Register(() =>
                            {
                                CancellationTokenSource value;
                                m_tokenSources.TryRemove(device.PointId, out value);
                                Interlocked.Decrement(ref m_switchCount);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => device.SwitchDianCi = false);
                            });
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
        }

        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid stack)
            {
                if (stack.BindingContext is DingLiangTypeList modify)
                {
                    // Remembers the row and opens the popup with fresh defaults.
                    m_selectDevice = modify;
                    ShowPopViews(true);
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // The popup and keyboard close before validation, so invalid input means reopening the
            // popup and typing again.
            ShowPopViews(false);

            if (m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            var isSwitch = false;
            var strLow = entry_low.Text;
            // The lower limit must be numeric and within 0 up to, but not including, 100.
            if (!string.IsNullOrEmpty(strLow) && BitUtils.IsNumeric(strLow))
            {
                var valueLow = Convert.ToSingle(strLow);
                if (valueLow < 0 || valueLow >= 100)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度下限值输入有误，范围>=0且<100");
                    return;
                }
                // A zero lower limit is remembered so the upper check can reject both limits being
                // 0.
                if (valueLow == 0)
                {
                    isSwitch = true;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值下限输入有误，范围>=0且<100");
                return;
            }

            var strHigh = entry_high.Text;
            if (!string.IsNullOrEmpty(strHigh) && BitUtils.IsNumeric(strHigh))
            {
                // valueLow here holds the upper limit.
                var valueLow = Convert.ToSingle(strHigh);
                if (valueLow < 0 || valueLow >= 100)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限值输入有误，范围>=0且<100");
                    return;
                }
                if (valueLow == 0 && isSwitch)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限、下限值不能同时为0");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值上限输入有误，范围>=0且<100");
                return;
            }

            var lowValue = Convert.ToSingle(strLow);
            var highValue = Convert.ToSingle(strHigh);
            // Equal limits pass: 30/60 and 40/40 are sent, while 60/30 is rejected.
            if (highValue < lowValue)
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度上限值不大于下限值，请确认");
                return;
            }

            // A toggled switch sends status 1 (enabled); otherwise 0.
            var status = sw_tog.IsToggled ? 1 : 0;
            await RequestAutoTask(m_selectDevice.Id, status, Convert.ToSingle(strLow), Convert.ToSingle(strHigh));
        }

        private async Task RequestAutoTask(int devId, int status, float param1, float param2)
        {
            try
            {
                // Both limits and the status are sent with a trailing 0; status -10 shows an alert
                // and status 0 needs no further action.
                var result = await ApiClient.GetInstance().PutDeviceAutoTask(devId, status, param1, param2, 0);
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                switch (result.Status)
                {
                    case 0:
                        break;
                    case -10:
                        DependencyService.Get<IMessage>().ShortAlert("网络异常");
                        break;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void ShowPopViews(bool bshow)
        {
            // The backdrop, container and form are shown or hidden together.
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            if (bshow)
            {
                // Opening resets the switch to on and clears both entries so earlier input does
                // not carry over.
                sw_tog.IsToggled = true;
                entry_high.Text = "";
                entry_low.Text = "";
            }
            else
            {
                // close keyboard
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
    }
}
