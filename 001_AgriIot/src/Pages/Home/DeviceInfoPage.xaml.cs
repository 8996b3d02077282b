/*
 * Shows one device's points in a list, keeps their values live from pushed messages, and lets the
 * user toggle switches, write numeric values, open history pages and add a device by scanning a QR
 * code. On first appearance the points are loaded from the API into a dictionary keyed by point
 * id. That dictionary backs the list and is the lookup the MessagingCenter handlers use to update
 * values on the main thread. A switch command marks its point as switching and starts a 25-second
 * token; a matching digital push or the timeout cancels it, which clears the flag and lowers the
 * pending count. While that count is above zero the page refuses to close. Leaving the page
 * unsubscribes the handlers, sets m_disposed and clears the load flag.
 */
using System;
using System.Collections.Concurrent;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Threading;
using ZXing.Mobile;
using ZXing.Common;
using System.Collections.Generic;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Set once the page leaves; the push handlers check it under the same lock and drop any
        /// update that arrives afterwards.
        /// </summary>
        private bool m_disposed = false;
        private readonly string m_Path = string.Empty;
        private readonly string m_Name = string.Empty;
        private readonly int m_DeviceTypeId;
        // page的数据tag，离开页面是清零
        private int m_dataLoad;
        #region 下发控制        
        // 离开页面是，查询是否正在操作，操作中则提示稍后
        private int m_switchCount = 0;
        /// <summary>
        /// One token source per point id with a switch command awaiting confirmation; a digital
        /// push for that point cancels it early.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        #endregion
        #region 数据表

        /// <summary>
        /// Point id to display model, shared by the list's ItemsSource and the push handlers, so
        /// updating a model here changes the row the user sees.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        #endregion

        private readonly int m_deviceId = 0;
        private readonly string m_deviceName = string.Empty;
        private bool m_online = false;
        /// <summary>
        /// Entry whose focus opened the value popup; Button_Clicked writes into it and ShowPopViews
        /// reads its binding context.
        /// </summary>
        private CustomEntry m_currentEntry = null;

        #region 构造函数
        /// <summary>
        /// Stores the device identity and the online flag; no data is loaded until OnAppearing
        /// runs.
        /// </summary>
        public DeviceInfoPage(string devName, int devId, int typeId,bool online)
        {           
            InitializeComponent();            
            m_DeviceTypeId = typeId;
            m_deviceId = devId;
            m_deviceName = devName;
            m_online = online;
        }
        #endregion

        #region 数据初始化
        protected override void OnAppearing()
        {
            base.OnAppearing();
            lblTitle.Text = m_deviceName;
            // 页面第一次加载数据
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                PointInit();
                AddNotify();
                // PointInit is async void, so the flag is set before the load has finished; its
                // failures are handled inside it.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }
        
        /// <summary>
        /// Both subscriptions are keyed by message name and this page, which is why the back
        /// handlers must unsubscribe the same pairs.
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog",
                (sender,model) =>
                {
                    // The callback is moved to the UI thread because it changes bound model
                    // properties.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lock (this)
                        {
                            if (m_disposed) { return; }
                            try
                            {
                                // Pushes for other devices or unknown point ids are ignored
                                // silently.
                                if (m_deviceId == model.DeviceId)
                                {
                                    if (m_dictionary.TryGetValue(model.PointId, out PointDataModel _model))
                                    {
                                        _model.Value = model.Value;
                                        _model.UpdateTime = model.Time;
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
            // Digital pushes also serve as the confirmation of a switch command sent from this
            // page.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital",
               (sender, model) =>
               {
                   Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                   {
                       lock (this)
                       {
                           if (m_disposed) { return; }
                           try
                           {
                               if (m_deviceId == model.DeviceId)
                               {
                                   if (m_dictionary.TryGetValue(model.PointId, out PointDataModel _model))
                                   {
                                       _model.Value = model.Value.ToString();
                                       _model.UpdateTime = model.Time;
                                       if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cts))
                                       {
                                           // Cancelling runs the callback registered in
                                           // Switch_Tapped, which removes the token, decrements
                                           // m_switchCount and clears Switching1.
                                           cts.Cancel();
                                       }
                                   }
                               }
                           }
                           catch(Exception)
                           {
                               DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                           }
                       }
                   });
               });
        }
        /// <summary>
        /// Rebuilds the dictionary from the API result; a non-zero status or null array leaves the
        /// list untouched, and exceptions become a network toast.
        /// </summary>
        private async void PointInit()
        {
            try
            {
                if (m_deviceId == 0) { return; }
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    IotPoint[] points = result.Result;
                    if (points != null)
                    {
                        m_dictionary.Clear();
                        PointDataModel model;
                        int orderNo = 1;
                        foreach (IotPoint point in points)
                        {
                            model = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                RwMode = point.RwMode,
                                Store = point.Store,
                                DeviceTypeId = m_DeviceTypeId,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = point.UpdateTime
                            };
                            model.OrderNo = orderNo++;
                            m_dictionary.TryAdd(model.Id, model);
                        }
                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        // The list height is set to fit every row so no inner scrolling is needed,
                        // for example 5 points give 280 on iOS and 240 elsewhere.
                        if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                        {
                            lvwPoints.HeightRequest = m_dictionary.Values.Count * 56;
                        }
                        else
                        {
                            lvwPoints.HeightRequest = m_dictionary.Values.Count * 48;
                        }
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 返回健响应
        /// <summary>
        /// Refuses to leave while a switch command is pending; otherwise unsubscribes and pops only
        /// once, guarded by m_disposed.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage,MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
                Thread.VolatileWrite(ref m_dataLoad, 0);
            }
        }

        /// <summary>
        /// Returning true keeps the page; false from base lets the hardware back button pop it
        /// after the handlers are removed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage,MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    Thread.VolatileWrite(ref m_dataLoad, 0);
                }
                else
                {
                    // A second press after the page is already marked disposed is swallowed so the
                    // pop cannot run twice.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }
        #endregion

        #region 更多按钮响应
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }
        #endregion

        #region 开关调节
        /// <summary>
        /// Users whose Level is above 3 are refused before any command is sent.
        /// </summary>
        private async void Switch_Tapped(object sender,EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is AbsoluteLayout layout)
            {
                object item = layout.BindingContext;
                if (item is PointDataModel model)
                {
                    if (m_online)
                    {
                        // Switching1 blocks repeated taps on the same point until the pending
                        // command is confirmed or times out.
                        if (model.Switching1)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the inverse of the current state: true sends "0", false sends "1".
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(model.Id, model.BooleanValue ? 0.ToString() : 1.ToString());
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            model.Switching1 = true;
                            // The source cancels itself after 25000 ms, so the switching state is
                            // cleared even if no digital push ever arrives.
                            CancellationTokenSource cts = new CancellationTokenSource(25000);
                            m_tokenSources.TryAdd(model.Id, cts);
                            cts.Token.Register(() =>
                            {
                                m_tokenSources.TryRemove(model.Id, out CancellationTokenSource removed);
                                Interlocked.Decrement(ref m_switchCount);
                                // The callback can run on a timer thread, so the UI-bound flag is
                                // reset on the main thread.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => model.Switching1 = false);
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作","确定");
                    }                  
                }
            }
        }
        #endregion

        #region 更多数据信息
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if(e.SelectedItem is PointDataModel model)
            {                
                // Points with Store 0 open no history page; the selection is still cleared.
                if (model.Store == 0)
                {
                    lvwPoints.SelectedItem = null;
                    return;
                }
                Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
            }
            // Clearing the selection lets the same row raise ItemSelected again on the next tap.
            lvwPoints.SelectedItem = null;
        }
        #endregion

        #region 扫描添加设备
        /// <summary>
        /// A scan runs only after the permission check passes; a cancelled scan returns null and
        /// nothing happens.
        /// </summary>
        private async void Scan_Clicked(object sender, EventArgs e)
        {
            if (await Utils.BitUtils.CheckPerssion())
            {
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                if (result != null)
                {
                    await Scan(result.Text);
                }
            }
        }

        /// <summary>
        /// 扫描二维码操作
        /// </summary>
        public async Task Scan(string Scane)
        {
            try
            {
                if (Scane != null)
                {
                    string str = Scane.Trim();
                    // The code must be exactly 13 characters: 3 decimal digits for kind, 8 hex
                    // characters for the address, and 2 characters passed on as infoSecurity.
                    if (str.Length != 13)
                    {
                        await DisplayAlert("该二维码有错误", "", "确定");
                        return;
                    }
                    // A non-numeric prefix makes Convert throw, which the outer catch reports as
                    // an unrecognised code.
                    int kind = Convert.ToInt32(str.Substring(0, 3));//3位字符串转int
                    string strId = (str.Substring(3, 8)).ToLower();//获取后面的IEEE地址，并且转为小写

                    // Checks the address two characters at a time, four pairs in all, before any
                    // dashes are inserted.
                    for (int i = 0; i < strId.Length; i += 2)
                    {
                        if (Utils.BitUtils.IsIllegalHexadecimal(strId.Substring(i, 2)))
                        {
                            await DisplayAlert("该二维码有错误", "", "确定");
                            return;
                        }
                    }

                    // Inserts a dash after every pair: "a1b2c3d4" becomes "a1-b2-c3d4" and then
                    // "a1-b2-c3-d4"; at i = 11 the condition 11 < 10 fails and the loop ends.
                    for (int i = 2; i < strId.Length - 1; strId = strId.Insert(i, "-"), i += 3)
                        ;
                    string infoSecurity = str.Substring(11, 2);//11,12位代表类型
                    // Kind 0 is rejected with a message and no API call is made.
                    if (kind == 0)
                    {
                        await DisplayAlert(string.Empty, "设备为链路设备", "确定");
                        return;
                    }
                    else
                    {
                        #region 扫码添加设备
                        try
                        {
                            EntityResult<DeviceBrif> result = await ApiClient.GetInstance().ScanAddDevicesAsync(strId, kind, infoSecurity, m_deviceId, m_Name, m_Path);
                            if (result.Status == 0)
                            {
                                DeviceBrif info = result.Result;
                                // The device info result is used only for its status; navigation
                                // happens only when both calls succeed.
                                var result1 = await ApiClient.GetInstance().GetDeviceInfoAsync(info.Id);
                                if (result1.Status == 0)
                                {
                                    // For a non-zero TypeId the current page is popped first, so
                                    // the new device page replaces it instead of stacking on top.
                                    if (info.TypeId != 0) { await Navigation.PopAsync(); }
                                    // Any non-zero device Status opens the new page as online.
                                    await Navigation.PushAsync(new DeviceInfoPage(info.Name, info.Id, info.TypeId, info.Status == 0 ? false : true));
                                }
                            }
                            else
                            {
                                await DisplayAlert(string.Empty, result.Msg, "确定");
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                        #endregion
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("该二维码不能识别");
            }
        }
        #endregion

        #region 历史数据切换

        /// <summary>
        /// Opens the multi-series history page for the tapped point, passing its device type.
        /// </summary>
        private void Swichground_Tapped(object sender,EventArgs e)
        {
            if(sender is StackLayout layout)
            {
                if(layout.BindingContext is PointDataModel model)
                {
                    Navigation.PushAsync(new ManyHisDataPage(model.Id, model.Name, model.Unit,model.DeviceTypeId, true));
                }
            }
        }
        #endregion

        #region 修改参数组控件
        /// <summary>
        /// Tapping the dimmed background closes the popup without writing anything.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is Button button)
            {
                // Only the Confirm button writes a value; any other button in the popup just
                // closes it.
                if (button == Entry_Confirm)
                {
                    if (m_currentEntry.BindingContext is PointDataModel model)
                    {
                        // Points with RwMode 0 are not written, and the popup still closes.
                        if (model.RwMode != 0)
                        {
                            try
                            {
                                string input = Entry_Number.Text.Trim();
                                if (Utils.BitUtils.IsVoildInt(input))
                                {
                                    Result result = await ApiClient.GetInstance().SetPointValueAsync(model.Id, input);
                                    if (result.Status == 0)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                                        // On success the entry shows the new value at once,
                                        // without waiting for a push.
                                        m_currentEntry.Text = input;
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("修改失败");
                            }

                        }
                    }
                }
                // Every path that passes the sender check closes the popup and hides the keyboard,
                // whether or not the write succeeded.
                ShowPopViews(false);
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        /// <summary>
        /// A focused entry opens the popup instead of the soft keyboard, so values are typed into
        /// Entry_Number.
        /// </summary>
        private void Blue_PWD_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry entry)
            {
                m_currentEntry = entry;
                if (m_currentEntry.IsFocused)
                {
                    ShowPopViews(true);
                }
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // The input is cleared on each opening, and the point's current value is shown as
                // the placeholder.
                Entry_Number.Text = "";
                if (m_currentEntry.BindingContext is PointDataModel model)
                {
                    Entry_Number.Placeholder = model.Value;
                }
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
                // Unfocusing the entry lets a later tap raise Focused again and reopen the popup.
                m_currentEntry.Unfocus();
            }
        }
        #endregion
    }
}
