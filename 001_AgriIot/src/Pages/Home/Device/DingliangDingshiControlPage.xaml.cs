/*
 * Loads the points of one device type, groups each run of five consecutive points into one list
 * row keyed by device id, and shows the rows in a list. OnAppearing loads the data once and then
 * subscribes to pushed "Analog" and "Digital" messages, which update the matching rows on the main
 * thread. A switch tap sends a command, raises m_switchCount and arms a 25-second timeout; a
 * matching digital push or the timeout undoes both. Back navigation is refused while any command
 * is pending; otherwise it unsubscribes and sets m_disposed, which push handlers check under
 * lock(this). A popup gathers a quantity and a timer value and submits them as an automatic task
 * for the tapped row.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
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
    public partial class DingliangDingshiControlPage : ContentPage
    {
        /// <summary>
        /// Set once the page leaves; push handlers check it under the same lock, so messages queued
        /// before unsubscribing are dropped afterwards.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Rows keyed by device id; if two groups share a device id, TryAdd keeps the first and
        /// later pushes update only that row.
        /// </summary>
        private readonly ConcurrentDictionary<long, DingLiangTypeList> m_devices = new ConcurrentDictionary<long, DingLiangTypeList>();
        /// <summary>
        /// 0 until the first load and subscription finish, then 1, so returning from DeviceInfoPage
        /// does not reload or subscribe again.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Count of switch commands still waiting for confirmation; Switch_Toggled allows new ones
        /// only while it is below 4, and back navigation is blocked while it is above 0.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Timeout sources keyed by switch point id, so a digital push for that point can find and
        /// cancel its source.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        public DingliangDingshiControlPage(string name, int deviceTypeId)
        {
            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_typeId = deviceTypeId;
            lblTitle.Text = name;
        }

        /// <summary>
        /// The flag is written only after both the load and the subscription have completed.
        /// </summary>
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

        private void AddNotify()
        {
            //实时接收推送
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Row properties are bound to the list, so updates are marshalled to the main
                // thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList dl))
                                {
                                    // The pushed point is checked against Param2Point, Param3Point
                                    // and TwoPointId in that order, and only the first match is
                                    // updated; Param2 gets Unit2 appended as in the load, e.g.
                                    // value "12.5" with Unit2 "L" gives "12.5L".
                                    if (dl.Param2Point == model.PointId)
                                    {
                                        dl.Param2 = model.Value + dl.Unit2;
                                    }
                                    else if (dl.Param3Point == model.PointId)
                                    {
                                        dl.Param3 = model.Value + dl.Unit3;
                                    }
                                    else if (dl.TwoPointId == model.PointId)
                                    {
                                        dl.Value2 = model.Value;
                                    }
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

            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList dl))
                                {
                                    // A push for the main switch point stores the new value and
                                    // starts a refresh of the second point; the call is not
                                    // awaited and handles its own errors.
                                    if (dl.PointId == model.PointId)
                                    {
                                        dl.Value = model.Value.ToString();
                                        //主按钮开关采集点改变同时请求调节
                                        RequestPointValue(dl);
                                    }
                                    else if (dl.Param1Point == model.PointId)
                                    {
                                        // A push for Param1Point is turned into a mode label; a
                                        // non-numeric value throws and reaches the catch below.
                                        dl.Param1 = GetModelByValue(model.Value.ToString());
                                    }
                                    // Any digital push for a known device, matched or not, stamps
                                    // the time and clears the busy flag.
                                    dl.UpdateTime = model.Time;
                                    dl.SwitchDianCi = false;
                                    //关闭超时取消器
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource token))
                                    {
                                        // Cancel runs the callback registered in Switch_Toggled,
                                        // which removes this entry and decrements m_switchCount.
                                        token.Cancel();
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
        /// 采集点值
        /// </summary>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                // Status 0 with a result updates Value2, -10 shows a network alert, and other
                // statuses are ignored.
                EntityResult<string> result = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        dingliang.Value2 = result.Result;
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
        /// <summary>
        /// 加载页面数据
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                ArrayResult<IotDevicePoint> result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The loading indicator is hidden as soon as a response arrives, whatever its
                // status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        IotDevicePoint[] points = result.Result;
                        m_devices.Clear();
                        // Points are read in steps of five: i is the main switch point and sets
                        // the row's device fields, i+1 the second value point, i+2 the mode, i+3
                        // Param2 and i+4 Param3. With 12 points, rows start at 0, 5 and 10, and
                        // the last row has only points 10 and 11, so its Param fields stay unset.
                        for (int i = 0, lenth = points.Length; i < lenth; i = i + 5)
                        {
                            IotDevicePoint point1 = points[i];
                            DingLiangTypeList item = new DingLiangTypeList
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
                            if (i + 1 < lenth)
                            {
                                IotDevicePoint point2 = points[i + 1];
                                item.TwoPointId = point2.Id;
                                item.PointName2 = point2.Name;
                                item.Unit2 = point2.Unit;
                                item.Value2 = point2.Value;
                            }
                            if (i + 2 < lenth)
                            {
                                IotDevicePoint point3 = points[i + 2];
                                item.Param1Point = point3.Id;
                                item.Param1 = GetModelByValue(point3.Value);
                            }
                            if (i + 3 < lenth)
                            {
                                IotDevicePoint point4 = points[i + 3];
                                item.Param2Point = point4.Id;
                                // Param2 is suffixed with the second point's unit, the same way
                                // the analog push handler builds it.
                                item.Param2 = point4.Value + item.Unit2;
                            }
                            if (i + 4 < lenth)
                            {
                                IotDevicePoint point5 = points[i + 4];
                                item.Param3Point = point5.Id;
                                item.Unit3 = point5.Unit;
                                item.Param3 = point5.Value + point5.Unit;
                            }
                            // The group's start index (0, 5, 10, …) is kept so the list can be
                            // sorted back into server order, since dictionary enumeration order is
                            // not guaranteed.
                            item.OrderNo = i;
                            m_devices.TryAdd(item.Id, item);
                        }
                        lvwPoints.ItemsSource = m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Each row is given 120 units of height.
                        lvwPoints.HeightRequest = m_devices.Values.Count * 120;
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

        /// <summary>
        /// Null or empty gives "标准模式", "1" gives "定量模式", and any other integer gives "标准模式". A
        /// non-integer makes Convert.ToInt32 throw, and the caller's catch block handles it.
        /// </summary>
        private string GetModelByValue(string param1)
        {
            var rtn = "标准模式";
            if (string.IsNullOrEmpty(param1))
            {
                return rtn;
            }
            int modelValue = Convert.ToInt32(param1);
            if (modelValue == 1)
            {
                rtn = "定量模式";
            }

            return rtn;
        }
        /// <summary>
        /// The header back button refuses while a command is pending. m_disposed keeps repeated
        /// taps from unsubscribing or popping twice.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                }
                else if (!m_disposed)
                {
                    //取消消息订阅
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");

                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press. This happens while a command is pending
        /// and after the page is already disposed; otherwise the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    return true;
                }
                else if (!m_disposed)
                {
                    //取消消息订阅
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList device)
            {
                Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, device.IsOnline));
            }
            // The selection is cleared so the same row can be tapped again.
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above RoleType.普通用户 are refused.
            if (ApiClient.GetInstance().Level > (int)RoleType.普通用户)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most four commands can be pending at once; a fifth tap shows a limit alert.
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout switchControl)
                {
                    var dm = switchControl.BindingContext;
                    if (dm is DingLiangTypeList point)
                    {
                        if (point.IsOnline)
                        {
                            // A row already waiting for confirmation takes no second command.
                            if (point.SwitchDianCi)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            // The command writes the opposite of the current boolean state, e.g. a
                            // row that is on sends "0".
                            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                            if (result.Status == 0)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                point.SwitchDianCi = true;
                                //添加超时取消器
                                CancellationTokenSource tokenSource = new CancellationTokenSource(25000);
                                m_tokenSources.TryAdd(point.PointId, tokenSource);
                                // Timeout and push confirmation both run this callback, so the
                                // count is decremented once per command.
                                tokenSource.Token.Register(() =>
                                {
                                    m_tokenSources.TryRemove(point.PointId, out CancellationTokenSource _);
                                    Interlocked.Decrement(ref m_switchCount);
                                    // The callback may run on a timer thread, so the bound flag is
                                    // cleared on the main thread.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.SwitchDianCi = false);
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
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// Tapping a row's edit area stores that row as the target of the popup and opens it.
        /// </summary>
        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if(sender is Grid grid)
            {
                if(grid.BindingContext is DingLiangTypeList model)
                {
                    m_selectDevice = model;
                    ShowPopViews(true);
                }
            }
        }

        /// <summary>
        /// 设备自动调
        /// </summary>
        private async Task RequestAutoTask(DingLiangTypeList model, int status, float param1, float param2)
        {
            try
            {
                // The task is sent with the device id, on/off status, quantity, timer minutes and
                // a trailing 0. Success clears the selection, so another submission needs a new
                // row tap.
                Result result = await ApiClient.GetInstance().PutDeviceAutoTask(model.Id, status, param1, param2, 0);
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                if (result.Status == 0)
                {
                    m_selectDevice = null;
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

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if (m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            // An empty or zero quantity counts as not set; any other value must be numeric and
            // between 0.1 and 1000, so "0.05" is rejected while "0" is accepted.
            var param1 = entry_dl.Text;
            float fParam1;
            bool dliangEmpty = false;
            if (string.IsNullOrEmpty(param1))
            {
                fParam1 = 0;
                dliangEmpty = true;
            }
            else if (BitUtils.IsNumeric(param1))//浮点类型判断
            {
                fParam1 = Convert.ToSingle(param1);
                if (fParam1 != 0 && (fParam1 < 0.1 || fParam1 > 1000))
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                    return;
                }
                if (fParam1 == 0)
                {
                    dliangEmpty = true;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                return;
            }
            // The timer must be an integer number of minutes from 1 to 1440 (24 hours), or empty
            // or zero to leave it unset.
            var param2 = entry_ds.Text;
            float fParam2;
            bool dshiEmpty = false;
            if (string.IsNullOrEmpty(param2))
            {
                fParam2 = 0;//输入为空
                dshiEmpty = true;
            }
            else if (BitUtils.IsVoildInt(param2))//整型类型判断
            {
                fParam2 = Convert.ToSingle(param2);
                if (fParam2 != 0 && (fParam2 < 1 || fParam2 > 1440))
                {
                    DependencyService.Get<IMessage>().ShortAlert("定时时间输入有误，不能超过24小时");
                    return;
                }
                if (fParam2 == 0)
                {
                    dshiEmpty = true;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("定时时间输入有误,不能超过24小时");
                return;
            }
            // At least one of the two values must be set, e.g. quantity "5" with an empty timer
            // passes with 5 and 0.
            if (dshiEmpty && dliangEmpty)
            {
                DependencyService.Get<IMessage>().ShortAlert("定时时间、定量值不能同时为0");
                return;
            }
            ShowPopViews(false);
            // The popup switch selects status 1 when on and 0 when off.
            var status = sw_tog.IsToggled ? 1 : 0;
            await RequestAutoTask(m_selectDevice, status, fParam1, fParam2);
        }
        //弹窗时弹出设置页面
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            // The time picker is hidden whenever the popup opens or closes.
            timeView.IsVisible = false;

            if (bshow)
            {
                // Opening the popup resets the switch to on and clears both inputs.
                sw_tog.IsToggled = true;
                entry_dl.Text = "";
                entry_ds.Text = "";
            }
            else
            {
                // Closing the popup also hides the keyboard, since an entry may still have focus.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        private DingLiangTypeList m_selectDevice;
        //弹开时间选择
        private void ShowTimePicker(bool bshow)
        {
            timeView.IsVisible = bshow;
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        //选择时间确定
        private void Confirm_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            var rs = new_timepicker.ReciveTime;
            // A zero-length picked time is taken as a full day (1440 minutes); otherwise the total
            // minutes are used, e.g. 1 h 30 min gives "90".
            if (rs.Ticks == 0)
            {
                entry_ds.Text = Convert.ToString(1440);
            }
            else
            {
                entry_ds.Text = rs.TotalMinutes.ToString();
            }
        }

        /// <summary>
        /// Focusing the timer entry opens the time picker and hides the keyboard, so the value is
        /// usually filled through the picker.
        /// </summary>
        private void entry_ds_Focused(object sender, FocusEventArgs e)
        {
            ShowTimePicker(true);
        }

        /// <summary>
        /// Closes the time picker and leaves the timer entry as it was.
        /// </summary>
        private void Delete_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
        }
    }
}
