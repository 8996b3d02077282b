/*
 * Shows one device's points, keeps them current from pushed messages, and sends switch and numeric
 * set-point requests. On first appearance it subscribes to the "Analog" and "Digital" messages,
 * then loads the device's points and sorts them by their position in the server list: status rows,
 * named control slots on the bound DantongdaoShuifeijiModel, and mode options in m_modelDict.
 * Every point is also indexed by Id in m_dictionary so pushed values can find it. A switch request
 * that the server accepts stays pending until a matching digital push or a 25-second timeout
 * cancels its token, and back navigation is refused while any request is pending. Tapping a
 * numeric entry opens a popup whose confirm button writes the typed value to that entry's point.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [global::Xamarin.Forms.Xaml.XamlFilePath("Pages\\Home\\Device\\DantongdaoShuifeijiPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        /// <summary>
        /// Con_one to Con_three are the mode keys UpdateCurrentModel switches on, and the same keys
        /// under which PointInitAsync stores the mode points at list positions 20 to 22 in
        /// m_modelDict.
        /// </summary>
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;
        private int m_deviceId;
        private string m_deviceName;
        /// <summary>
        /// Becomes true once the page leaves through either back handler; push handlers return
        /// early after that, and the back handlers unsubscribe only the first time.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Number of switch requests the server accepted whose confirmation has not arrived yet.
        /// RequestOpenClose increments it, and the token callback decrements it on a push or on
        /// timeout; back navigation is blocked while it is above zero.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// 0 until the first PointInitAsync has returned, then 1. It is accessed with VolatileRead
        /// and VolatileWrite because the async load and the UI handlers both touch it.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// One pending-confirmation token per point Id. The digital push handler cancels the token
        /// to end the wait early.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        private PointDataModel m_selectModel;
        /// <summary>
        /// The CustomEntry that last received focus. Button_Clicked and ShowPopViews(bool) read its
        /// BindingContext, so the popup has to be opened through CustomEntry_Focused first.
        /// </summary>
        private CustomEntry m_currentEntry;

        /// <summary>
        /// Every loaded point keyed by Id, including points held only in control slots or in
        /// m_modelDict. Pushed messages are matched against it.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>();
        /// <summary>
        /// Mode options keyed 1 to 3, filled from list positions 20 to 22, and used both as the
        /// list popup's items and by UpdateCurrentModel.
        /// </summary>
        private ConcurrentDictionary<int, PointDataModel> m_modelDict = new ConcurrentDictionary<int, PointDataModel>();
        public DantongdaoShuifeijiPage(string name, int id, string url)
        {
            InitializeComponent();
            // Semi-transparent black (alpha 0.7) layer shown behind both popups.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            // The web view shows this URL and is reloaded on each digital push that matches one of
            // this device's points.
            this.cus_wkview.WebURL = url;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing also fires when returning from HistoricalDataPage or BasicInfoPage, so
            // the flag keeps subscription and loading to the first appearance only.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync(m_deviceId);
                // Set only after loading has finished, so Switch_Toggled ignores taps made while
                // points are still loading.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Each handler hops to the main thread because it changes bound properties. It then
            // locks on the page so it cannot interleave with the back handlers that set
            // m_disposed.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            // Pushed points whose Id this device did not load are ignored.
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel item))
                            {
                                item.Value = model.Value;
                                item.UpdateTime = model.Time;
                            }
                        }
                        catch (Exception)
                        {

                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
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
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel item))
                            {
                                item.Value = model.Value.ToString();
                                item.UpdateTime = model.Time;
                                // Clears the pending indicator that RequestOpenClose set when the
                                // request was accepted.
                                item.Switching1 = false;
                                // Points with RwMode 0 are restyled from their new value, so their
                                // image, colour and lamp text follow the push; writable points
                                // keep their styling.
                                if (item.RwMode == 0)
                                {
                                    UpdateDigitalData(item);
                                }
                                this.cus_wkview.Reload();
                                // Cancelling runs the callback registered in RequestOpenClose,
                                // which removes the token, decrements m_switchCount and clears
                                // Switching1. With no pending request for this point nothing else
                                // happens.
                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource source))
                                {
                                    source.Cancel();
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
        }

        /// <summary>
        /// 事件的响应函数（固定格式）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while a switch confirmation is pending, so the pending
                // callbacks still have a live page to update.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                // The flag makes a second tap after the first pop do nothing.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog"); ;
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// 检测当前状态
        /// </summary>
        /// <param name="bcheckHandleAuto"></param>
        /// <returns></returns>
        private bool CheckCurrentState(bool bcheckHandleAuto)
        {
            // Remote operation is allowed only if the first three NormalModel rows permit it. Row
            // 0 named with "远程" must be BooleanValue true, row 1 named with "故障" must have a Value
            // of 0 or less, and row 2 named with "急停" must be BooleanValue true. A row whose name
            // lacks its keyword is not checked. With bcheckHandleAuto, AutoHandleControl must also
            // be false. No binding model or an empty list gives false. Example: rows [远程 true, 故障
            // "0", 急停 true] with AutoHandleControl true give true for false and false for true.
            bool ret = false;
            DantongdaoShuifeijiModel download = BindingContext as DantongdaoShuifeijiModel;
            if (download != null)
            {
                List<PointDataModel> list = download.NormalModel;
                // The positions checked here match PointInitAsync, which adds server positions 0
                // to 2 to NormalModel before any sensor rows.
                if (list.Count > 0)
                {
                    PointDataModel item0 = list[0];
                    if (item0 != null && item0.Name.Contains("远程"))
                    {
                        if (!item0.BooleanValue)
                        {
                            return ret;
                        }
                    }
                    if (list.Count > 1)
                    {
                        PointDataModel item2 = list[1];
                        if (item2 != null && item2.Name.Contains("故障"))
                        {
                            if (Convert.ToInt32(item2.Value) > 0)
                            {
                                return ret;
                            }
                        }
                    }
                    if (list.Count > 2)
                    {
                        PointDataModel item3 = list[2];
                        if (item3 != null && item3.Name.Contains("急停"))
                        {
                            if (!item3.BooleanValue)
                            {
                                return ret;
                            }
                        }
                    }
                    if (bcheckHandleAuto)
                    {
                        if (download.AutoHandleControl != null && download.AutoHandleControl.BooleanValue)
                        {
                            return ret;
                        }
                    }
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// 根据名字指定设备状态
        /// </summary>
        /// <param name="point"></param>
        private void UpdateDigitalData(PointDataModel point)
        {
            // Styles a point by the first keyword found in its Name, in the order "远程", "故障",
            // "急停"; a point matching none is left unchanged.
            if (point != null)
            {
                if (point.Name.Contains("远程"))
                {
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "远程";
                    }
                    else
                    {
                        point.Image = "bz_auto_gray.png";
                        point.ValueColor = ComConstants.Text_color_huise;
                        point.BooleanLamp = "本地";
                    }
                }
                else if (point.Name.Contains("故障"))
                {
                    // Value is parsed as an integer, so for example "2" gives the red "故障" style
                    // and "0" gives green "正常".
                    if (Convert.ToInt32(point.Value) > 0)
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "故障";
                    }
                    else
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                }
                else if (point.Name.Contains("急停"))
                {
                    // The emergency-stop signal reads true as normal: true gives green "正常", and
                    // false gives red "急停".
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                    else
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "急停";
                    }
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the hardware back press. That happens while a request is
            // pending and after the page has already been marked disposed; the first allowed press
            // unsubscribes and lets the base class navigate back.
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        private void text_Click(object sender, EventArgs e)
        {
            // The tapped Grid's BindingContext is the point whose history is opened.
            Grid btn = sender as Grid;
            if (btn != null)
            {
                PointDataModel item = btn.BindingContext as PointDataModel;
                if (item != null)
                {
                    this.Navigation.PushAsync(new HistoricalDataPage(item.Id, item.Name, item.Unit));
                }
            }
        }
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Opens the device's basic information by the id passed to the constructor.
            this.Navigation.PushAsync(new BasicInfoPage(m_deviceId));

        }
        private async void Switch_Toggled(object sender, EventArgs e)
        {

            // Taps are ignored until the first load completes, so the binding model and its
            // control slots exist.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            Grid btn = sender as Grid;
            if (btn != null)
            {
                DantongdaoShuifeijiModel item = btn.BindingContext as DantongdaoShuifeijiModel;
                if (item != null)
                {
                    PointDataModel model = null;
                    // The auto/manual switch needs only the status checks; any other grid also
                    // requires auto/manual control to be off.
                    if (btn == grid_auto)
                    {
                        if (!CheckCurrentState(false))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        model = item.AutoHandleControl;
                    }
                    else
                    {
                        if (!CheckCurrentState(true))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                    }
                    if (model != null)
                    {
                        // Requests the opposite of the current state: a point reading true is sent
                        // false ("0"), and a point reading false is sent true ("1").
                        if (model.BooleanValue)
                        {
                            await RequestOpenClose(model, false);
                        }
                        else
                        {
                            await RequestOpenClose(model, true);
                        }
                    }
                }
            }
        }
        private async Task PointInitAsync(int id)
        {
            DantongdaoShuifeijiModel download = new DantongdaoShuifeijiModel();
            try
            {
                // Clears the Id index before refilling it from the server response.
                m_dictionary.Clear();
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // A Status of 0 means success; otherwise the point list is skipped, but an empty
                // binding model is still set below.
                if (result.Status == 0)
                {
                    var array = result.Result;
                    if (array != null)
                    {
                        var tempRetList = new List<PointDataModel>();
                        var one = new PointDataModel();
                        int index = 0;
                        foreach (var model in array)
                        {
                            var item = new PointDataModel()
                            {
                                Id = model.Id,
                                Name = model.Name,
                                SignalType = model.SignalType,
                                DataType = model.DataType,
                                RwMode = model.RwMode,
                                Store = model.Store,
                                Value = model.Value,
                                Unit = model.Unit,
                                UpdateTime = Convert.ToDateTime(model.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss"),
                            };
                            /**switch 循环以list序号为标准*/
                            switch (index)
                            {
                                // Positions 0 to 2 are status points, styled by UpdateDigitalData
                                // and shown first in NormalModel.
                                case 0:
                                    UpdateDigitalData(item);
                                    tempRetList.Add(item);
                                    break;
                                case 1:
                                    UpdateDigitalData(item);
                                    tempRetList.Add(item);
                                    break;
                                case 2:
                                    UpdateDigitalData(item);
                                    tempRetList.Add(item);
                                    break;
                                case 3:
                                    // Positions 3 to 6, 14, 15, 18 and 19 fill named control slots
                                    // on the binding model and are not shown in NormalModel.
                                    download.AutoHandleControl = item;
                                    break;
                                case 4:
                                    download.ChangeControlModel = item;
                                    break;
                                case 5:
                                    download.WaterTimeLenControlModel = item;
                                    break;
                                case 6:
                                    download.WaterAmountControlModel = item;
                                    break;
                                case 8:
                                    // Positions 8 to 13, 16 and 17 get an icon and are appended to
                                    // NormalModel after the status rows.
                                    item.Image = "turang_ec.png";
                                    tempRetList.Add(item);
                                    break;
                                case 9:
                                    item.Image = "turang_damp.png";
                                    tempRetList.Add(item);
                                    break;
                                case 10:
                                    item.Image = "turang_temp.png";
                                    tempRetList.Add(item);
                                    break;
                                case 11:
                                    item.Image = "plc_liuliang.png";
                                    tempRetList.Add(item);
                                    break;
                                case 12:
                                    item.Image = "plc_liuliang.png";
                                    tempRetList.Add(item);
                                    break;
                                case 13:
                                    item.Image = "fy_ec.png";
                                    tempRetList.Add(item);
                                    break;
                                case 14:
                                    download.DampDownLimitModel = item;
                                    break;
                                case 15:
                                    download.DampUpLimitModel = item;
                                    break;
                                case 16:
                                    item.Image = "EC_down_level.png";
                                    tempRetList.Add(item);
                                    break;
                                case 17:
                                    item.Image = "EC_up_level.png";
                                    tempRetList.Add(item);
                                    break;
                                case 18:
                                    download.StartWaterControlModel = item;
                                    break;
                                case 19:
                                    download.EndWaterControlModel = item;
                                    break;
                                case 20:
                                    // Positions 20 to 22 become the selectable modes 1 to 3.
                                    // Position 7 and positions from 23 on are only stored in
                                    // m_dictionary.
                                    m_modelDict.TryAdd(1, item);
                                    break;
                                case 21:
                                    m_modelDict.TryAdd(2, item);
                                    break;
                                case 22:
                                    m_modelDict.TryAdd(3, item);
                                    break;
                                case 23:
                                    break;
                                case 24:
                                    break;
                                case 25:
                                    break;
                                case 26:
                                    break;
                                case 27:
                                    break;
                            }
                            // Every point goes into the index whatever its slot, so pushes reach
                            // control points as well; on a duplicate Id the first point is kept.
                            m_dictionary.TryAdd(item.Id, item);
                            index++;
                        }

                        download.NormalModel = tempRetList;
                    }
                }
                BindingContext = download;
                // Starts in mode 1: the water grid is shown, lbl_model takes mode 1's name if that
                // option was loaded, and the mode list is closed.
                UpdateCurrentModel(Con_one);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // Users whose level is above 3 are refused before any request is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                string value = "0";
                if (bValue)
                {
                    value = "1";
                }
                // The server is told "1" to switch on and "0" to switch off.
                var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                if (result.Status == 0)
                {
                    // Marks the request pending: the count blocks back navigation and Switching1
                    // drives the point's busy display.
                    Interlocked.Increment(ref m_switchCount);
                    point.Switching1 = true;
                    // The source cancels itself after 25 seconds, so a pending request ends even
                    // if no digital push arrives.
                    CancellationTokenSource source = new CancellationTokenSource(25 * 1000);
                    m_tokenSources.TryAdd(point.Id, source);
                    // The callback runs either from the push handler's Cancel or on timeout. It
                    // removes the token, releases the back-navigation block and clears the busy
                    // flag on the main thread, because on timeout it does not run there.
                    source.Token.Register(() =>
                    {
                        m_tokenSources.TryRemove(point.Id, out CancellationTokenSource s);
                        Interlocked.Decrement(ref m_switchCount);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                    });

                }
                else
                {
                    // A non-zero status shows the server's own message and leaves nothing pending.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }
        #region 弹窗相关操作

        /// <summary>
        /// This overload shows or hides the numeric popup using the given placeholder text; in both
        /// cases it closes the mode list. The background tap calls it with an empty placeholder to
        /// close everything.
        /// </summary>
        private void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;

            }
            stack_list.IsVisible = false;
        }
        /// <summary>
        /// Opening the mode list shows m_modelDict's values over the dimmed background and hides
        /// the numeric popup; closing hides every popup layer.
        /// </summary>
        public void ShowModelPopList(bool bshow)
        {
            if (bshow)
            {
                stack_list.IsVisible = true;
                type_listview.ItemsSource = m_modelDict.Values;
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = false;
            }
            else
            {
                stack_list.IsVisible = false;
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }
        /// <summary>
        /// Index 1 shows the water grid, 2 the unit's grid and 3 the moisture grid. Any other index
        /// leaves the grids as they are. The list popup is closed either way.
        /// </summary>
        private void UpdateCurrentModel(int index)
        {
            m_modelDict.TryGetValue(index, out PointDataModel model);
            if (model != null)
            {
                lbl_model.Text = model.Name;
            }
            switch (index)
            {
                case Con_one:
                    grid_damp.IsVisible = false;
                    grid_water.IsVisible = true;
                    grid_shuifeiji.IsVisible = false;
                    break;
                case Con_two:
                    grid_damp.IsVisible = false;
                    grid_water.IsVisible = false;
                    grid_shuifeiji.IsVisible = true;
                    break;
                case Con_three:
                    grid_damp.IsVisible = true;
                    grid_water.IsVisible = false;
                    grid_shuifeiji.IsVisible = false;
                    break;
            }
            ShowModelPopList(false);
        }
        /// <summary>
        /// 弹窗背景点击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }
        private void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItemIndex is zero-based and the mode keys start at 1. Choosing the first row
            // gives UpdateCurrentModel(1), and a cleared selection (-1) gives 0, which only closes
            // the list.
            int index = e.SelectedItemIndex;
            UpdateCurrentModel(index + 1);
        }
        private void Select_Model_Tapped(object sender, EventArgs e)
        {
            ShowModelPopList(true);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The permission check returns before the popup is closed, so a refused user still
            // sees it.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            Button btn = (Button)sender;
            if (btn == Entry_Confirm)
            {
                PointDataModel model = m_currentEntry.BindingContext as PointDataModel;
                // Only writable points (RwMode not 0) are sent; otherwise the button just closes
                // the popup.
                if (model != null && model.RwMode != 0)
                {
                    try
                    {
                        string value = Entry_Number.Text.Trim();
                        // The text is sent only if BitUtils.IsVoildInt accepts it. A null or
                        // failing read lands in the catch as "修改失败".
                        if (BitUtils.IsVoildInt(value))
                        {
                            var result = await ApiClient.GetInstance().SetPointValueAsync(model.Id, value);
                            if (result.Status == 0)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("修改成功");
                                // On success the value is copied into the entry that opened the
                                // popup; a non-zero status closes the popup without a message.
                                m_currentEntry.Text = value;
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
            else if (btn == Entry_Cancel)
            {

            }
            // Confirm and cancel both end here, closing the popup and unfocusing the entry so it
            // can raise Focused again.
            ShowPopViews(false);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // Focusing a numeric entry opens the popup instead of editing the entry in place, and
            // the keyboard is hidden afterwards so input goes through Entry_Number.
            CustomEntry model = sender as CustomEntry;
            if (model != null)
            {
                m_currentEntry = model;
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
                // Entry_Number is cleared each time the popup opens, and the point's current value
                // is shown as a placeholder hint.
                Entry_Number.Text = "";
                var tempmodel = m_currentEntry.BindingContext as PointDataModel;
                if (tempmodel != null)
                {
                    Entry_Number.Placeholder = tempmodel.Value;
                }
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
                // Unfocusing lets the same entry trigger CustomEntry_Focused again on the next
                // tap; this requires m_currentEntry to have been set by a focus first.
                m_currentEntry.Unfocus();
            }
        }
        #endregion
    }
}
