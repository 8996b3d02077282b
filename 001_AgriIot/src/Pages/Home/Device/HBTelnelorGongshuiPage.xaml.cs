/*
 * Shows one water-supply device's data points and a web view, and lets the user switch one control
 * point and type in numeric values. On first appearance the page subscribes to "Analog" and
 * "Digital" push messages sent from LoginPage, then loads the device's points once. Loading places
 * them by position into a TelnelorGongshuiModel that becomes the BindingContext, and also indexes
 * them by id in m_dictionary so pushes can update them in place. A switch request marks the point
 * busy and raises m_switchCount, and both back paths refuse to leave while that count is above
 * zero. Each request ends when a Digital push for that point cancels its token, or when the
 * token's 25-second timeout fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HBTelnelorGongshuiPage : ContentPage
    {
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;

        /// <summary>
        /// Device id from the constructor, used to load points and to open BasicInfoPage.
        /// </summary>
        private int m_deviceId;
        private string m_deviceName;
        /// <summary>
        /// Set once the push subscriptions are removed; push handlers check it so they do nothing
        /// after the page has been left.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Number of switch commands the server has accepted but not yet confirmed or timed out;
        /// changed only through Interlocked and read under the page lock.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// 0 until the first PointInitAsync has finished, then 1; read and written with volatile
        /// access because toggles and OnAppearing both consult it.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Point whose entry opened the input popup; Button_Clicked sends the typed value to this
        /// point's id.
        /// </summary>
        private PointDataModel m_selectModel;

        /// <summary>
        /// One pending-switch token per point id, added by RequestOpenClose and removed by the
        /// token's own callback, so a Digital push can end the wait early by cancelling it.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Every loaded point keyed by id, including the control point and any beyond the displayed
        /// positions, so pushed values reach the same objects the UI is bound to.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();

        public HBTelnelorGongshuiPage(string name, int id, string url)
        {
            InitializeComponent();
            // Black at 0.7 alpha, a dimming backdrop shown behind the input popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            // The web view loads the given URL, and a Digital push later reloads it.
            cus_wkview.WebURL = url;
        }

        /// <summary>
        /// OnAppearing also runs when returning from pushed pages such as HistoricalDataPage; the
        /// flag keeps subscriptions and loading to the first appearance only, so handlers are not
        /// registered twice.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync(m_deviceId);
                // Set after the await, so Switch_Toggled ignores toggles raised while points are
                // still loading or binding; it is set even if loading failed, because
                // PointInitAsync catches its own exceptions.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private static void ShowMessage(string text)
        {
            DependencyService.Get<IMessage>().ShortAlert(text);
        }

        private void AddNotify()
        {
            // Push callbacks may arrive off the UI thread, so each update is posted to the main
            // thread before touching bound properties.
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
                            PointDataModel point;
                            // Pushes for ids not loaded on this page are ignored.
                            if (m_dictionary.TryGetValue(model.PointId, out point))
                            {
                                point.Value = model.Value;
                                point.UpdateTime = model.Time;
                            }
                        }
                        catch (Exception)
                        {
                            ShowMessage("您的网络信号弱或网络异常");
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
                            PointDataModel point;
                            if (m_dictionary.TryGetValue(model.PointId, out point))
                            {
                                point.Value = model.Value.ToString();
                                point.UpdateTime = model.Time;
                                // A confirmed digital value ends the busy state for this point,
                                // whether or not this page asked for the change.
                                point.Switching1 = false;
                                // Only read-only points (RwMode 0) get their image, colour and
                                // lamp text recomputed; the writable control point keeps its look.
                                if (point.RwMode == 0)
                                {
                                    UpdateDigitalData(point);
                                }
                                cus_wkview.Reload();
                                CancellationTokenSource tokenSource;
                                if (m_tokenSources.TryGetValue(model.PointId, out tokenSource))
                                {
                                    // Cancelling runs the callback registered in RequestOpenClose,
                                    // which removes this entry, decrements m_switchCount and
                                    // clears Switching1 again.
                                    tokenSource.Cancel();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            ShowMessage("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Header back button; it has the same guard as OnBackButtonPressed but pops the page
        /// itself.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    ShowMessage("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Depends on the order set in PointInitAsync: position 0 is the remote/local point, 1 the
        /// fault point and 2 the emergency stop, each checked only if its name holds the matching
        /// text. Example: a fault value of "1" gives Convert.ToInt32 = 1 &gt; 0, so remote
        /// operation is refused. It also returns false when the model or its list is missing or
        /// empty.
        /// </summary>
        private bool CheckCurrentState()
        {
            TelnelorGongshuiModel model = BindingContext as TelnelorGongshuiModel;
            if (model == null)
            {
                return false;
            }
            List<PointDataModel> points = model.NormalModel;
            if (points.Count <= 0)
            {
                return false;
            }

            PointDataModel remote = points[0];
            if (remote != null && remote.Name.Contains("远程") && !remote.BooleanValue)
            {
                return false;
            }
            if (points.Count > 1)
            {
                PointDataModel fault = points[1];
                if (fault != null && fault.Name.Contains("故障") && Convert.ToInt32(fault.Value) > 0)
                {
                    return false;
                }
            }
            if (points.Count > 2)
            {
                PointDataModel emergencyStop = points[2];
                if (emergencyStop != null && emergencyStop.Name.Contains("急停") && !emergencyStop.BooleanValue)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses the image, colour and lamp text from the point's name marker. For the
        /// emergency-stop point the meaning is inverted: BooleanValue true means normal and false
        /// means stopped. The fault point uses the numeric Value (&gt; 0 is a fault) instead of
        /// BooleanValue. Any other name falls back to open or closed.
        /// </summary>
        private void UpdateDigitalData(PointDataModel point)
        {
            if (point == null)
            {
                return;
            }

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
            else if (point.BooleanValue)
            {
                point.Image = "bz_auto_open.png";
                point.ValueColor = ComConstants.Text_color_lvse;
                point.BooleanLamp = "开";
            }
            else
            {
                point.Image = "bz_stop_handle.png";
                point.ValueColor = ComConstants.Text_color_hongse;
                point.BooleanLamp = "关";
            }
        }

        /// <summary>
        /// Hardware back button; returning true consumes the press, so the page stays while a
        /// switch is pending and is not popped a second time once disposed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    ShowMessage("任务正在执行");
                    return true;
                }
                if (m_disposed)
                {
                    return true;
                }
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                m_disposed = true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Tapping a point's grid opens that point's history, using its id, name and unit.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }
            PointDataModel point = grid.BindingContext as PointDataModel;
            if (point != null)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// Only grid_auto maps to a point, the control point stored at position 8; any other grid
        /// leaves point null and nothing is sent. The requested state is the opposite of the
        /// current BooleanValue.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }
            TelnelorGongshuiModel model = grid.BindingContext as TelnelorGongshuiModel;
            if (model == null)
            {
                return;
            }

            PointDataModel point = null;
            if (grid == grid_auto)
            {
                if (!CheckCurrentState())
                {
                    ShowMessage("当前系统状态，不支持手机端远程操作");
                    return;
                }
                point = model.WaterHandleControl;
            }
            if (point != null)
            {
                await RequestOpenClose(point, !point.BooleanValue);
            }
        }

        /// <summary>
        /// Points are mapped by their position in the API result. Positions 0–2 and 9 are status
        /// points styled by UpdateDigitalData, and 3–7 are measurements given fixed icons; all of
        /// these go into NormalModel. Position 8 becomes WaterHandleControl only. Example: with 12
        /// points, positions 10 and 11 reach m_dictionary but are not displayed.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            TelnelorGongshuiModel retModel = new TelnelorGongshuiModel();
            try
            {
                // Cleared first so ids from a previous load cannot linger.
                m_dictionary.Clear();
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                if (result.Status == 0)
                {
                    IotPoint[] points = result.Result;
                    if (points != null)
                    {
                        List<PointDataModel> normalModel = new List<PointDataModel>();
                        int index = 0;
                        foreach (IotPoint item in points)
                        {
                            PointDataModel model = new PointDataModel();
                            model.Id = item.Id;
                            model.Name = item.Name;
                            model.SignalType = item.SignalType;
                            model.DataType = item.DataType;
                            model.RwMode = item.RwMode;
                            model.Store = item.Store;
                            model.Value = item.Value;
                            model.Unit = item.Unit;
                            // The server's time is reformatted to a fixed 24-hour pattern; an
                            // unparsable time throws and is reported by the catch below.
                            model.UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss");

                            switch (index)
                            {
                                case 0:
                                case 1:
                                case 2:
                                case 9:
                                    UpdateDigitalData(model);
                                    normalModel.Add(model);
                                    break;
                                case 3:
                                    model.Image = "plc_main_volt.png";
                                    normalModel.Add(model);
                                    break;
                                case 4:
                                    model.Image = "plc_pinlv.png";
                                    normalModel.Add(model);
                                    break;
                                case 5:
                                    model.Image = "plc_gonglv.png";
                                    normalModel.Add(model);
                                    break;
                                case 6:
                                    model.Image = "plt_elect.png";
                                    normalModel.Add(model);
                                    break;
                                case 7:
                                    model.Image = "plc_volt.png";
                                    normalModel.Add(model);
                                    break;
                                case 8:
                                    retModel.WaterHandleControl = model;
                                    break;
                            }
                            index++;
                            m_dictionary.TryAdd(model.Id, model);
                        }
                        retModel.NormalModel = normalModel;
                    }
                }
                // Assigned even when Status is non-zero, which binds an empty model with no
                // NormalModel list.
                BindingContext = retModel;
            }
            catch (Exception)
            {
                ShowMessage("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // Users whose level is above 3 may not operate devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // Switching1 stays true from an accepted command until a confirming push or the
                // timeout, so repeated taps do not send overlapping commands.
                if (point.Switching1)
                {
                    ShowMessage("设备正在操作");
                    return;
                }
                string value = bValue ? "1" : "0";
                Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                if (result.Status == 0)
                {
                    // Counted only after the server accepts the command; a rejected request shows
                    // the server's message and leaves no pending state.
                    Interlocked.Increment(ref m_switchCount);
                    point.Switching1 = true;
                    // The token cancels itself after 25000 ms, so a missing confirmation still
                    // releases the busy state and back navigation.
                    CancellationTokenSource tokenSource = new CancellationTokenSource(25000);
                    m_tokenSources.TryAdd(point.Id, tokenSource);
                    tokenSource.Token.Register(() =>
                    {
                        CancellationTokenSource removed;
                        m_tokenSources.TryRemove(point.Id, out removed);
                        Interlocked.Decrement(ref m_switchCount);
                        // The token callback can run on a timer thread, so the bound property is
                        // reset on the main thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                    });
                    return;
                }
                ShowMessage(result.Msg);
            }
            catch (Exception)
            {
                ShowMessage("修改失败");
            }
        }

        /// <summary>
        /// The native keyboard is suppressed and the popup is used instead; its placeholder shows
        /// the point's current value as a hint.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            CustomEntry entry = sender as CustomEntry;
            if (entry == null)
            {
                return;
            }
            PointDataModel point = entry.BindingContext as PointDataModel;
            if (point != null)
            {
                ShowPopViews(true, point.Value);
                m_selectModel = point;
            }
        }

        /// <summary>
        /// The backdrop, group and popup are always shown or hidden together; the placeholder
        /// changes only when showing.
        /// </summary>
        private void ShowPopViews(bool bshow, string defvalue)
        {
            bgStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            pop_view.IsVisible = bshow;
            if (bshow)
            {
                Entry_Number.Placeholder = defvalue;
            }
        }

        /// <summary>
        /// Handles every popup button: only Entry_Confirm sends a value, and any button closes the
        /// popup and hides the keyboard afterwards.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if ((Button)sender == Entry_Confirm)
            {
                try
                {
                    string input = Entry_Number.Text;
                    if (string.IsNullOrEmpty(input))
                    {
                        ShowPopViews(false, "");
                        ShowMessage("请输入值");
                        return;
                    }
                    // Non-numeric text is refused locally before any request is made.
                    if (BitUtils.IsNumeric(input))
                    {
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, input);
                        if (result.Status == 0)
                        {
                            ShowMessage("修改成功");
                            // The local value is updated only after the server reports success, so
                            // the bound display matches what was stored.
                            m_selectModel.Value = input;
                        }
                        else
                        {
                            ShowMessage("修改失败");
                        }
                    }
                    else
                    {
                        ShowMessage("请输入有效数字");
                    }
                }
                catch (Exception)
                {
                    ShowMessage("修改失败");
                }
            }
            ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Tapping the dimmed background closes the popup without sending anything.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }
    }
}
