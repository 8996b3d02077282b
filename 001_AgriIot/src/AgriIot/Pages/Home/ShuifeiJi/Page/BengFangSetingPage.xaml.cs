/*
 * Shows one device's data points in a list and lets the user read, toggle and edit them. On the
 * first appearance it loads the points into a dictionary keyed by point id and subscribes to
 * pushed messages from LoginPage. Analog pushes update and reformat a point's value. Digital
 * pushes set the value and end that point's pending switch state. A toggle or a typed value is
 * sent through ApiClient. Each toggle stays pending until a matching digital push or a 25-second
 * timeout, and leaving the page is refused while any toggle is pending.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangSetingPage : ContentPage
    {
        /// <summary>
        /// Set once the page has unsubscribed and is leaving; pushed updates queued after that are
        /// dropped under the same lock.
        /// </summary>
        private bool m_disposed = false;
        private readonly int m_deviceId;
        private readonly string m_deviceName;
        private bool m_isOnline;
        /// <summary>
        /// Number of toggles sent but not yet confirmed or timed out; while above zero, both back
        /// paths refuse to leave.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// Used as a 0/1 flag through volatile reads and writes: 1 once points were loaded and
        /// subscriptions added, and reset to 0 when the page is left.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// The row entry that opened the edit popup; Button_Clicked and ShowPopViews read it, so it
        /// must be set by Blue_PWD_Focused first.
        /// </summary>
        private Views.CustomEntry m_currentEntry;
        /// <summary>
        /// One timeout source per point with a pending toggle; a digital push for that point
        /// cancels it early.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();

        public BengFangSetingPage(int devId, string devName, bool isOnline)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_deviceName = devName;
            m_isOnline = isOnline;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Returning from a pushed child page raises OnAppearing again; the flag stops a second
            // load and a second set of subscriptions. PointInit is not awaited, so the flag is set
            // before loading finishes.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                PointInit();
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        private void AddNotify()
        {
            // Messages may arrive on any thread; each handler moves to the main thread and checks
            // m_disposed under the lock before touching bound models.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (LoginPage sender, MessagePushModelAnalog model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Pushes for point ids not loaded on this page are ignored.
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel pointModel))
                                {
                                    pointModel.Value = model.Value;
                                    pointModel.UpdateTime = model.Time;
                                    // Reapplies the name-based decimal formatting, so a pushed
                                    // "12.3456" for a pressure point shows as "12.35".
                                    UpdatePointValues(pointModel);
                                }
                            }
                            catch (Exception)
                            {
                                Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (LoginPage sender, MessagePushModelDigital model) =>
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
                                    pointModel.Value = model.Value.ToString();
                                    pointModel.UpdateTime = model.Time;
                                    pointModel.Switching1 = false;
                                    // Cancelling runs the callback registered in Switch_Tapped,
                                    // which removes the source, lowers m_switchCount and clears
                                    // Switching1 again.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource source))
                                    {
                                        source.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        private async void PointInit()
        {
            try
            {
                // A device id of 0 leaves the list empty without calling the API.
                if (m_deviceId == 0)
                    return;
                var rlt = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                // Status 0 is treated as success; any other status leaves the list as it was.
                if (rlt.Status == 0)
                {
                    var points = rlt.Result;

                    if (points != null)
                    {
                        // Dictionary keys are point ids; if the response repeats an id, TryAdd
                        // keeps the first model and the later one is not listed.
                        m_dictionary.Clear();

                        int index = 1;
                        PointDataModel pointModel;
                        foreach (var point in points)
                        {
                            pointModel = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                Store = point.Store,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = point.UpdateTime,
                            };
                            UpdatePointValues(pointModel);
                            // OrderNo records the response order starting at 1.
                            pointModel.OrderNo = index++;
                            m_dictionary.TryAdd(pointModel.Id, pointModel);
                        }
                        // The list is sorted by OrderNo because dictionary enumeration order is
                        // not defined.
                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch
            {
                Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void UpdatePointValues(PointDataModel pointModel)
        {
            // Only points with SignalType 1 are reformatted, and only when Value parses as a
            // double; otherwise the text is left unchanged.
            if (pointModel.SignalType == 1)
            {
                // Names containing the pressure, EC, level or flow keywords get two decimals, e.g.
                // "7.456" becomes "7.46"; EC and PH are matched case-insensitively via ToUpper.
                if (pointModel.Name.Contains("压力") || pointModel.Name.ToUpper().Contains("EC") || pointModel.Name.Contains("液位") || pointModel.Name.Contains("流量"))
                {
                    if (double.TryParse(pointModel.Value, out var value))
                    {
                        pointModel.Value = string.Format("{0:F2}", value);
                    }
                }
                else if (pointModel.Name.ToUpper().Contains("PH") || pointModel.Name.Contains("电压") || pointModel.Name.Contains("电流"))
                {
                    // pH, voltage and current names get one decimal, e.g. "220.37" becomes
                    // "220.4".
                    if (double.TryParse(pointModel.Value, out var value))
                    {
                        pointModel.Value = string.Format("{0:F1}", value);
                    }
                }
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // A pending toggle blocks leaving so its timeout callback still has a live page to
                // update.
                if (m_switchCount > 0)
                {
                    Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    // PopAsync is not awaited; m_disposed is set right after it starts.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
                // Clearing the flag means a later appearance of this same instance loads and
                // subscribes again.
                Thread.VolatileWrite(ref m_dataLoad, 0);
            }
        }


        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // Returning true cancels the hardware back navigation.
                    return true;
                }
                if (!m_disposed)
                {

                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                    Thread.VolatileWrite(ref m_dataLoad, 0);
                }
                else
                {
                    // Already left through the toolbar button, so a second back press is
                    // swallowed.
                    return true;
                }
            }
            // Only this path lets the platform perform the pop.
            return base.OnBackButtonPressed();
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not change points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is AbsoluteLayout absoluteLayout)
            {
                var context = absoluteLayout.BindingContext ;
                var point = context as PointDataModel;
                if (point != null)
                {
                    // Sends the inverse of the current BooleanValue: "0" when on, "1" when off.
                    var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                    if (result.Status == 0 )
                    {
                        Interlocked.Increment(ref m_switchCount);
                        point.Switching1 = true;
                        // The source cancels itself after 25000 ms if no digital push confirms the
                        // change first.
                        var src = new CancellationTokenSource(25000);

                        // TryAdd keeps an existing source for the same point id.
                        m_tokenSources.TryAdd(point.Id, src);
                        // The callback runs once, on timeout or on early cancel, possibly off the
                        // main thread; only the UI change is marshalled.
                        src.Token.Register(() =>
                        {
                            m_tokenSources.TryRemove(point.Id, out CancellationTokenSource s);
                            Interlocked.Decrement(ref m_switchCount);
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                        });
                    }
                    else
                    {
                        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel pointModel)
            {
                // Points with Store 0 have no history page; the selection is cleared so the row
                // can be tapped again.
                if (pointModel.Store == 0)
                {
                    lvwPoints.SelectedItem = null;
                    return;
                }
                Navigation.PushAsync(new HistoricalDataPage(pointModel.Id, pointModel.Name, pointModel.Unit));
            }
            // Clearing the selection lets the same row raise ItemSelected on the next tap.
            lvwPoints.SelectedItem = null;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // This permission check returns before the popup is closed or the keyboard hidden.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is Button button)
            {
                // Only the confirm button writes; any other button just closes the popup.
                if (button == Entry_Confirm)
                {
                    if (m_currentEntry.BindingContext is PointDataModel pointModel )
                    {
                        // Points with RwMode 0 are not written.
                        if (pointModel.RwMode != 0)
                        {
                            try
                            {
                                string text = Entry_Number.Text.Trim();
                                // Text that fails BitUtils.IsVoildInt is rejected with an alert
                                // and nothing is sent.
                                if (BitUtils.IsVoildInt(text))
                                {
                                    var result = await ApiClient.GetInstance().SetPointValueAsync(pointModel.Id, text);
                                    if (result.Status == 0)
                                    {
                                        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("修改成功");
                                        // The row shows the new text only when the server returns
                                        // status 0; other statuses show no message.
                                        m_currentEntry.Text = text;
                                    }
                                }
                                else
                                {
                                    Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                                }
                            }
                            catch (Exception)
                            {
                                Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("修改失败");
                            }
                        }
                    }
                }
            }
            // Reached on every path except the permission denial, so the popup closes after
            // success, failure or cancel.
            ShowPopViews(false);
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void Blue_PWD_Focused(object sender, FocusEventArgs e)
        {
            if (sender is Views.CustomEntry entry)
            {
                m_currentEntry = entry;
                // Only a focus gain opens the popup; the system keyboard is then hidden and input
                // goes through Entry_Number.
                if (m_currentEntry.IsFocused)
                {
                    ShowPopViews(true);
                }
            }
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = bshow;
                groupView.IsVisible = bshow;
                pop_view.IsVisible = bshow;
                // The popup field starts empty, with the point's current value as its placeholder.
                Entry_Number.Text = "";
                if (m_currentEntry.BindingContext is PointDataModel pointModel)
                {
                    Entry_Number.Placeholder = pointModel.Value;
                }
            }
            else
            {
                bgStack.IsVisible = bshow;
                groupView.IsVisible = bshow;
                pop_view.IsVisible = bshow;
                // Removing focus from the row entry lets focusing it again raise Focused and
                // reopen the popup.
                m_currentEntry.Unfocus();
            }
        }
    }
}
