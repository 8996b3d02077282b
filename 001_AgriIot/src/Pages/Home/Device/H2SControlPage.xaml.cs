/*
 * Loads the points of one device type, groups each run of five consecutive points into one list
 * row keyed by device id, and binds the rows to the list. Once loaded, the page listens for analog
 * and digital value pushes sent from LoginPage through MessagingCenter and writes them into the
 * matching rows. Toggling a row's switch writes a new value to its first point and counts the
 * pending write, with a 25-second cancellation source per point that a matching digital push
 * cancels early. Leaving the page is refused while any write is pending; otherwise it unsubscribes
 * and sets m_disposed so later pushes are ignored. A popup collects two bounds from 0 to 100 and
 * an on/off state and sends them as an auto task for the chosen row's device.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class H2SControlPage : ContentPage
    {
        /// <summary>
        /// Set when the back navigation unsubscribes; push handlers check it under lock(this), so
        /// updates already queued to the main thread are dropped afterwards.
        /// </summary>
        private bool m_disposed = false;
        private readonly int m_typeId = 0;
        /// <summary>
        /// Rows keyed by device id, filled by RequestDeviceTypeData and looked up by both push
        /// handlers. If two groups carry the same device id, TryAdd keeps the first.
        /// </summary>
        private readonly ConcurrentDictionary<long, DingLiangTypeList> m_devices = new ConcurrentDictionary<long, DingLiangTypeList>();
        /// <summary>
        /// One entry per point id with a switch write awaiting confirmation. Cancellation, by a
        /// digital push or the 25-second timeout, removes the entry and decrements m_switchCount.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Becomes 1 after the first load attempt. RequestDeviceTypeData catches its own
        /// exceptions, so the flag is set even when that request failed.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Switch writes awaiting confirmation or timeout; Switch_Toggled caps it at 4, and both
        /// back paths refuse to leave while it is above zero.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// Row whose popup was opened last; ConfirmButton_Clicked sends the task for its Id.
        /// </summary>
        private DingLiangTypeList m_selectDevice = null;

        public H2SControlPage(string name, int deviceTypeId)
        {
            InitializeComponent();
            // Alpha 0.7 makes the popup backdrop semi-transparent black.
            this.bgStack.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
            m_typeId = deviceTypeId;
            this.lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // CompareExchange with 0 and 0 only reads the flag atomically and never changes it.
            if(Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribing after the load means pushes arrive when m_devices already holds the
                // rows.
                AddNotify();
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Analog pushes are handled on the main thread because they change row properties
            // shown in the list. The point id is tested against the row's fifth, fourth and then
            // second point; any other id changes nothing.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", new Action<LoginPage, MessagePushModelAnalog>((sender, model) => {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList item))
                                {
                                    if (item.Param3Point == model.PointId)
                                    {
                                        // Fifth point: value with its own unit appended, the same
                                        // form the load builds.
                                        item.Param3 = model.Value + item.Unit3;
                                    }
                                    else if (item.Param2Point == model.PointId)
                                    {
                                        // Fourth point: takes the second point's unit, matching
                                        // how the load builds Param2.
                                        item.Param2 = model.Value + item.Unit2;
                                    }
                                    else if (item.TwoPointId == model.PointId)
                                    {
                                        // Second point: raw value with no unit.
                                        item.Value2 = model.Value;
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
            }));

            // Digital pushes update either the first point's value or the third point's mode text.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", new Action<LoginPage, MessagePushModelDigital>((sender, model) => {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList item))
                                {
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = model.Value.ToString();
                                    }
                                    else if (item.Param1Point == model.PointId)
                                    {
                                        item.Param1 = GetModelByValue(model.Value.ToString());
                                    }

                                    // These steps run for every digital push for a known device,
                                    // even when its point id matches neither branch.
                                    item.UpdateTime = model.Time;
                                    item.SwitchDianCi = false;
                                    // Cancelling runs the callback registered in Switch_Toggled,
                                    // which removes this entry and decrements m_switchCount.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource token))
                                    {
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
            }));
        }

        /// <summary>
        /// Reads the current value of the row's second point into Value2. Status -10 shows a
        /// network alert; other non-zero statuses are silent.
        /// </summary>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                EntityResult<string> response = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        string value = response.Result;
                        dingliang.Value2 = value;
                    }
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                ArrayResult<IotDevicePoint> res = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The loading indicator is hidden once the call returns, whatever its status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (res.Status == 0)
                {
                    if (res.Result != null)
                    {
                        IotDevicePoint[] ps = res.Result;
                        m_devices.Clear();
                        // Points arrive as one flat array and every five make a row: switch point,
                        // second reading, mode point, then two parameter points. For example, 12
                        // points give rows at i = 0, 5 and 10, and the last row has only points 10
                        // and 11, so its Param fields stay unset.
                        for (int i = 0; i < ps.Length; i += 5)
                        {
                            IotDevicePoint point = ps[i];
                            DingLiangTypeList dingliang = new DingLiangTypeList()
                            {
                                Id = point.DeviceId,
                                Name = point.DeviceName,
                                DeviceType = point.DeviceType,
                                ComCode = point.DeviceCode,
                                SignalType = point.SignalType,
                                DevImage = "dt" + point.DeviceTypeId.ToString() + ".png",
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
                            // These bounds checks let a short final group build a partial row
                            // instead of reading past the array.
                            if(i + 1 < ps.Length)
                            {
                                IotDevicePoint p2 = ps[i + 1];
                                dingliang.TwoPointId = p2.Id;
                                dingliang.PointName2 = p2.Name;
                                dingliang.Unit2 = p2.Unit;
                                dingliang.Value2 = p2.Value;
                            }
                            if (i + 2 < ps.Length)
                            {
                                IotDevicePoint p3 = ps[i + 2];
                                dingliang.Param1Point = p3.Id;
                                dingliang.Param1 = GetModelByValue(p3.Value);
                            }
                            if (i + 3 < ps.Length)
                            {
                                IotDevicePoint p4 = ps[i + 3];
                                dingliang.Param2Point = p4.Id;
                                // The fourth point's value gets the second point's unit, not its
                                // own.
                                dingliang.Param2 = p4.Value + dingliang.Unit2;
                            }
                            if (i + 4 < ps.Length)
                            {
                                IotDevicePoint p5 = ps[i + 4];
                                dingliang.Param3Point = p5.Id;
                                dingliang.Unit3 = p5.Unit;
                                dingliang.Param3 = p5.Value + p5.Unit;
                            }
                            // ConcurrentDictionary does not keep insertion order, so the group's
                            // start index restores server order when the rows are bound.
                            dingliang.OrderNo = i;
                            m_devices.TryAdd(dingliang.Id, dingliang);
                        }
                        // Binds a sorted snapshot list; rows added to m_devices later are not
                        // shown unless ItemsSource is assigned again.
                        this.lvwPoints.ItemsSource = m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Fixed 120 units per row, e.g. 3 rows request 360.
                        this.lvwPoints.HeightRequest = m_devices.Values.Count * 120;
                    }
                }
                else if (res.Status == -10)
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
        /// Null or empty input, and any integer other than 1, give the standard-mode text; 1 gives
        /// the quantitative-mode text. Non-integer text such as "1.5" makes Convert.ToInt32 throw,
        /// and both callers handle that in their own try blocks.
        /// </summary>
        private string GetModelByValue(string param1)
        {
            string desc = "标准模式";
            if (string.IsNullOrEmpty(param1))
            {
                return desc;
            }
            int ret = Convert.ToInt32(param1);
            if(ret == 1)
            {
                desc = "定量模式";
            }
            return desc;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // A pending switch write keeps the page open until it is confirmed or times out.
                if(m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    // Unsubscribing before the pop stops pushes from reaching a page that is
                    // leaving.
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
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
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays.
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                else
                {
                    // Already unsubscribed: the press is consumed and nothing else happens.
                    return true;
                }
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList item)
            {
                Navigation.PushAsync(new DeviceInfoPage(item.Name, item.Id, item.TypeId, item.IsOnline));
            }
            // Clearing the selection lets a tap on the same row raise ItemSelected again.
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users with a level above 3 are refused.
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // At most four switch writes may be pending at once.
            if(m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            // The handler is attached to an AbsoluteLayout in the row template, whose binding
            // context is the row.
            if(sender is AbsoluteLayout layout)
            {
                object context = layout.BindingContext;
                if (context is DingLiangTypeList item)
                {
                    if (item.IsOnline)
                    {
                        // A write for this row is still waiting for its digital push or timeout.
                        if (item.SwitchDianCi)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends "0" when BooleanValue is true and "1" otherwise. A non-zero status
                        // leaves the row and counter untouched, with no message.
                        Result response = await ApiClient.GetInstance().SetPointValueAsync(item.PointId, item.BooleanValue ? "0" : "1");
                        if (response.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            item.SwitchDianCi = true;
                            CancellationTokenSource tk = new CancellationTokenSource(25000); // 25秒超时
                            // If the point already has an entry, TryAdd keeps the old one and this
                            // source is cancelled only by its own timeout.
                            m_tokenSources.TryAdd(item.PointId, tk);
                            // The callback runs on cancellation by push or by the 25000 ms timer,
                            // which may be off the UI thread, so the row flag is cleared through
                            // the main thread.
                            tk.Token.Register(() => {
                                m_tokenSources.TryRemove(item.PointId, out var tokenSrc);
                                Interlocked.Decrement(ref m_switchCount);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => item.SwitchDianCi = false);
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

        /// <summary>
        /// A Grid in the row template; its row becomes the popup's target.
        /// </summary>
        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if(sender is Grid grid)
            {
                if(grid.BindingContext is DingLiangTypeList data)
                {
                    m_selectDevice = data;
                    ShowPopViews(true);
                }
            }
        }

        /// <summary>
        /// Sends the on/off status and both bounds for the device, with 0 as the last argument.
        /// Only status -10 is reported; other failures are silent.
        /// </summary>
        private async Task RequestAutoTask(int devId, int status, float param1, float param2)
        {
            try
            {
                Result ret = await ApiClient.GetInstance().PutDeviceAutoTask(devId, status, param1, param2, 0);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (ret.Status != 0)
                {
                    if (ret.Status == -10)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("网络异常");
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Tapping the backdrop closes the popup without sending anything.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        /// <summary>
        /// Both bounds must be numeric and within 0 to 100, not both 0, and the upper not below the
        /// lower. Example: low "20", high "10" is rejected; low "0", high "0" is rejected; low "0",
        /// high "50" is sent.
        /// </summary>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if(m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            bool bLow = false;
            // 输入验证
            string low = entry_low.Text;
            if (!string.IsNullOrEmpty(low) && BitUtils.IsNumeric(low))
            {
                float high_v = Convert.ToSingle(low);
                if (high_v < 0 || high_v > 100)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度下限值输入有误，范围>=0且<=100");
                    return;
                }
                else
                {
                    // Remembers a zero lower bound for the check that both bounds are not 0.
                    if(high_v == 0)
                    {
                        bLow = true;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值下限输入有误，范围>=0且<=100");
                return;
            }
            string high = entry_high.Text;
            if (!string.IsNullOrEmpty(high) && BitUtils.IsNumeric(high))
            {
                float high_v = Convert.ToSingle(high);
                if (high_v < 0 || high_v > 100)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限值输入有误，范围>=0且<=100");
                    return;
                }
                else
                {
                    if (high_v == 0 && bLow)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("湿度上限、下限值不能同时为0");
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值上限输入有误，范围>=0且<=100");
                return;
            }

            // 湿度上限不能比湿度下限小
            if(Convert.ToSingle(high) < Convert.ToSingle(low))
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度上限值不大于下限值，请确认");
                return;
            }
            // 通知服务器自动任务状态变更
            ShowPopViews(false);
            // The popup switch gives status 1 when on and 0 when off.
            int status = sw_tog.IsToggled ? 1 : 0;
            await RequestAutoTask(m_selectDevice.Id, status, Convert.ToSingle(low), Convert.ToSingle(high));
        }

        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            if (bshow)
            {
                // Opening resets the switch to on and clears both entries, so values never carry
                // over from a previous opening.
                sw_tog.IsToggled = true;
                entry_high.Text = "";
                entry_low.Text = "";
            }
            else
            {
                // Closing also hides the soft keyboard left open by the entries.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
    }
}
