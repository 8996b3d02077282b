/*
 * Shows one device's points and lets the user switch its controls. On first appearance it
 * subscribes to pushed "Analog" and "Digital" messages and loads the device's points once from the
 * API. Each point is routed by its position in the server list into either a status and
 * measurement list or one of six control slots of a ChuShuiGuanModel, which becomes the
 * BindingContext. Every point is also indexed by Id so pushes can update the bound models in
 * place. A toggle sends a set-value request and marks the point as switching until a Digital push
 * or a 25 second timeout releases it, and leaving the page is refused while any switch is still
 * pending.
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChuShuiGuanPage : ContentPage
    {
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;

        /// <summary>
        /// Holds one token source per point whose switch command the server accepted but that is
        /// not yet confirmed, keyed by point Id. The callback registered in RequestOpenClose
        /// removes the entry when a push cancels the token or the timeout fires.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Maps every point from the last load to its bound model by Id, so push handlers can
        /// update it in place. TryAdd keeps the first model if the server returns a duplicate Id.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>();


        private int m_deviceId;
        private string m_deviceName;

        /// <summary>
        /// Becomes true once the message subscriptions are dropped on leaving. Push handlers check
        /// it under the same lock so they stop updating the page after that.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Counts switch commands that are accepted but not yet confirmed or timed out. A non-zero
        /// value blocks both back paths.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Stays 0 until the first PointInitAsync finishes, then becomes 1. It stops a second load
        /// on later appearances and makes Switch_Toggled ignore toggles fired before loading is
        /// done.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// The point whose entry opened the value popup. Button_Clicked writes the typed value to
        /// this point.
        /// </summary>
        private PointDataModel m_selectModel;


        public ChuShuiGuanPage(string name,int id,string url)
        {
            InitializeComponent();
            (bgStack as VisualElement).BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            // The url only feeds the embedded web view, while the id drives the point load and
            // BasicInfoPage.
            cus_wkview.WebURL = url;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from HistoricalDataPage or BasicInfoPage raises OnAppearing again. Once
            // the flag is 1, that neither resubscribes nor reloads.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Subscribing happens before the load, so pushes that arrive while the dictionary
                // is still empty find no point and are dropped.
                AddNotify();
                await PointInitAsync(m_deviceId);
                // The flag is set only after the await, so toggles raised while bindings are first
                // applied are ignored by Switch_Toggled.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Handles analog pushes by copying the value and time into the matching point. Ids not
            // in m_dictionary are ignored. The work is marshalled to the main thread because these
            // are bound properties.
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
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel pointModel))
                                {
                                    pointModel.Value = model.Value;
                                    pointModel.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                                return;
                            }
                        }
                    }
                });
            });
            // Handles digital pushes. The value is stored as text and Switching1 is cleared.
            // Points with RwMode 0 get their lamp restyled, and the web view reloads.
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
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value.ToString();
                                    point.UpdateTime = model.Time;
                                    point.Switching1 = false;
                                    // Only RwMode 0 points are restyled here. Control points keep
                                    // the styling they have.
                                    if (point.RwMode == 0)
                                    {
                                        UpdateDigitalData(point);
                                    }
                                    cus_wkview.Reload();
                                    // A push for a point with a pending command ends its wait
                                    // early. The registered callback then removes the entry and
                                    // decrements m_switchCount.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cancellationToken))
                                    {
                                        cancellationToken.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                                return;
                            }
                        }
                    }
                });
            });
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // While any command awaits confirmation, the page refuses to close so the pending
                // callbacks still have a live page to update.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                // m_disposed keeps the pop and unsubscribe from running twice on repeated taps.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returns true only when the status list is non-empty and none of its first three
        /// positions blocks remote control. Each position blocks only when its name holds the
        /// expected text and its value is in the blocking state. A position whose name does not
        /// match passes. For example, position 1 named with "故障" and Value "2" gives 2 &gt; 0, so
        /// the result is false. A missing ChuShuiGuanModel or an empty list also gives false.
        /// </summary>
        private bool CheckCurrentState()
        {
            bool retValue = false;
            ChuShuiGuanModel viewModel = BindingContext as ChuShuiGuanModel;
            if (viewModel != null)
            {
                var list = viewModel.NormalModel;
                if (list.Count>0)
                {
                    var pointOne = list[0];
                    if (pointOne!=null&&pointOne.Name.Contains("远程"))
                    {
                        if (!pointOne.BooleanValue)
                        {
                            return retValue;
                        }
                    }
                    if (list.Count > 1)
                    {
                        var pointTwo = list[1];
                        if (pointTwo != null && pointTwo.Name.Contains("故障"))
                        {
                            // Convert.ToInt32 parses the text value, and a null value counts as 0,
                            // which does not block.
                            if (Convert.ToInt32(pointTwo.Value) > 0)
                            {
                                return retValue;
                            }
                        }
                    }
                    if (list.Count > 2)
                    {
                        var pointThree = list[2];
                        if (pointThree != null && pointThree.Name.Contains("急停"))
                        {
                            if (!pointThree.BooleanValue)
                            {
                                return retValue;
                            }
                        }
                    }
                    retValue = true;
                }
            }
            return retValue;
        }
        /// <summary>
        /// Sets the icon, colour and lamp text of a status point from its name and current value.
        /// The name checks run in order, so the first match decides. A name matching none of the
        /// three leaves the point unchanged, as does a null point. The "故障" point counts as active
        /// when its numeric value is above 0. The other two use BooleanValue.
        /// </summary>
        private void UpdateDigitalData(PointDataModel point)
        {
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
                }else if (point.Name.Contains("故障"))
                {
                    if (Convert.ToInt32(point.Value)>0)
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
                }else if (point.Name.Contains("急停"))
                {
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
            // Takes the same lock as the push handlers, so m_disposed cannot change while a push
            // is being applied.
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays while a
                    // switch is pending.
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    // Only the first accepted press unsubscribes and lets the base class navigate
                    // back.
                    return base.OnBackButtonPressed();
                }
            }
            // After teardown, further back presses are swallowed.
            return true;
        }

        /// <summary>
        /// Opens the history of the tapped status or measurement row, using the point that the
        /// row's Grid is bound to.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                var model = grid.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// Sends the opposite of the selected control's current BooleanValue. Which control is used
        /// depends on which named Grid raised the event. A Grid not in the chain leaves model null,
        /// so nothing is sent.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Thread.VolatileRead(ref m_dataLoad)==0)
            {
                return;
            }
            var grid = sender as Grid;
            if (grid != null)
            {
                ChuShuiGuanModel viewModel = grid.BindingContext as ChuShuiGuanModel;
                if (viewModel != null)
                {
                    PointDataModel model = null;
                    // The status check applies to every control, including the auto/manual switch
                    // itself.
                    if (!CheckCurrentState())
                    {
                        DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                        return;
                    }
                    // Only the pump and bypass controls also require AutoHandleControl to be off
                    // first.
                    if (grid == sw_zengyabeng|| grid == sw_panglufa)
                    {
                        if (viewModel.AutoHandleControl.BooleanValue)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("请先操作至手动，再控制");
                            return;
                        }
                        else
                        {
                            if (grid == sw_zengyabeng)
                            {
                                model = viewModel.ZengyaBengControlModel;
                            }else if (grid == sw_panglufa)
                            {
                                model = viewModel.PangluFaControlModel;
                            }
                        }
                    }else if (grid == sw_fangshuifa)
                    {
                        model = viewModel.FangShuiFaControlModel;
                    }else if (grid == sw_paiwufa)
                    {
                        model = viewModel.PaiWuFaControlModel;
                    }else if (grid == sw_bushuifa)
                    {
                        model = viewModel.BuShuiFaControlModel;
                    }else if (grid == grid_auto)
                    {
                        model = viewModel.AutoHandleControl;
                    }
                    if (model!=null)
                    {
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

        /// <summary>
        /// Builds the bound model purely from the order of the server list. Positions 0–2 become
        /// styled status lamps at the front of NormalModel. Positions 3–8 are appended as
        /// measurements with fixed icons. Positions 9–14 fill the six control slots. Later points
        /// only enter m_dictionary. For example, a list of 10 points yields 9 rows in NormalModel,
        /// and only BuShuiFaControlModel is set.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            ChuShuiGuanModel retModel = new ChuShuiGuanModel();
            try
            {
                 
                // The dictionary is cleared before the request, so a failed load leaves pushes
                // nothing to match.
                m_dictionary.Clear();
                var array = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // A non-zero Status still binds the new model, but without any points.
                if (array.Status == 0)
                {
                    var arrayPoints = array.Result;
                    if (arrayPoints != null)
                    {
                        List<PointDataModel> list = new List<PointDataModel>();
                        int i = 0;
                        foreach (var point in arrayPoints)
                        {
                            var dataModel = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                Store = point.Store,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = Convert.ToDateTime(point.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            switch (i)
                            {
                                case 0:
                                          UpdateDigitalData(dataModel);
                                    // At positions 0–2 the list already holds exactly i items, so
                                    // inserting at i keeps server order, just as Add would.
                                    list.Insert(0, dataModel);
                                    break;
                                case 1:
                                    UpdateDigitalData(dataModel);
                                    list.Insert(1, dataModel);
                                    break;
                                case 2:
                                    UpdateDigitalData(dataModel);
                                    list.Insert(2, dataModel);
                                    break;
                                case 3:
                                    dataModel.Image = "ronglinag.png";
                                    list.Add(dataModel);
                                    break;
                                case 4:
                                    dataModel.Image = "wendu.png";
                                    list.Add(dataModel);
                                    break;
                                case 5:
                                    dataModel.Image = "plc_main_volt.png";
                                    list.Add(dataModel);
                                    break;
                                case 6:
                                    dataModel.Image = "plc_shunshi.png";
                                    list.Add(dataModel);
                                    break;
                                case 7:
                                    dataModel.Image = "wendu.png";
                                    list.Add(dataModel);
                                    break;
                                case 8:
                                    dataModel.Image = "killlamp_temp.png";
                                    list.Add(dataModel);
                                    break;
                                case 9:
                                    retModel.BuShuiFaControlModel = dataModel;
                                    break;
                                case 10:
                                    retModel.PaiWuFaControlModel = dataModel;
                                    break;
                                case 11:
                                    retModel.FangShuiFaControlModel = dataModel;
                                    break;
                                case 12:
                                    retModel.ZengyaBengControlModel = dataModel;
                                    break;
                                case 13:
                                    retModel.PangluFaControlModel = dataModel;
                                    break;
                                case 14:
                                    retModel.AutoHandleControl = dataModel;
                                    break;
                            }
                            m_dictionary.TryAdd(dataModel.Id, dataModel);
                            i++;
                        }
                        retModel.NormalModel = list;
                    }
                }
                // Binding only after the loop means the page sees one complete model. An exception
                // skips the binding and shows the network toast instead.
                BindingContext = retModel;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // Users whose Level is above 3 get an alert and no request is sent.
            if (ApiClient.GetInstance().Level>3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // Switching1 stays true from an accepted command until confirmation or timeout,
                // which blocks a second command on the same point.
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                string sValue = "0";
                if (bValue)
                {
                    sValue = "1";
                }
                // "1" turns the point on and "0" turns it off.
                var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, sValue);
                if (result.Status == 0)
                {
                    // The count and pending state begin only after the server accepts the command.
                    // Rejected commands show result.Msg and leave nothing pending.
                    Interlocked.Increment(ref m_switchCount);
                    point.Switching1 = true;
                    // 25000 ms is the longest the page waits for a Digital push before releasing
                    // the point on its own.
                    CancellationTokenSource source = new CancellationTokenSource(25000);
                    m_tokenSources.TryAdd(point.Id, source);
                    // Runs exactly once, either when a push cancels the token or when the timeout
                    // fires. The callback is not on the UI thread, so the bound Switching1 flag is
                    // reset through the main thread.
                    source.Token.Register(() =>
                    {
                        m_tokenSources.TryRemove(point.Id, out _);
                        Interlocked.Decrement(ref m_switchCount);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }

        /// <summary>
        /// The entry only opens the custom popup, so the soft keyboard is hidden at once. The
        /// tapped point is remembered for the confirm button.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            var entry = sender as CustomEntry;
            if (entry != null)
            {
                var model = entry.BindingContext as PointDataModel;
                if (model != null)
                {
                    ShowPopViews(true, model.Value);
                    m_selectModel = model;
                }
            }
        }
        private void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // The point's current value appears as the placeholder, so the input starts empty.
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }

        /// <summary>
        /// Shared by the popup's buttons. Only Entry_Confirm sends a value, and every other button
        /// just closes the popup. The permission check runs first for any button. A denied user
        /// therefore returns without the popup being closed.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if ((Button)sender==Entry_Confirm)
            {
                try
                {
                    string sValue = Entry_Number.Text;
                    // Empty input closes the popup at once and sends nothing.
                    if (string.IsNullOrEmpty(sValue))
                    {
                        ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    // Only text that BitUtils.IsNumeric accepts is sent. Other text shows a toast
                    // and falls through to closing the popup.
                    if (BitUtils.IsNumeric(sValue))
                    {
                        var result = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, sValue);
                        if (result.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            // The value shown is updated right away on success, without waiting
                            // for an Analog push.
                            m_selectModel.Value = sValue;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改失败");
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
            // Reached after a send, a failure or invalid input, and for non-confirm buttons.
            ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

        }

        /// <summary>
        /// Tapping the dimmed backdrop dismisses the popup without sending anything.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }
    }
}
