/*
 * Shows the points of one MQTT device and keeps their values current from pushed messages. On
 * first appearance the page subscribes to "Digital" and "Analog" messages, then loads the point
 * list from the API into a dictionary keyed by point id, whose objects also feed the bound list.
 * Tapping a switch sends the inverted value, marks the point as switching and starts a 25-second
 * token. A pushed value for that point cancels the token early, and the token callback clears the
 * busy state. While that state is set, both back paths refuse to leave the page.
 */
using AgriIot.DataLogic;
using AgriIot.Serve;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MQTTDevicePage : ContentPage
    {
        // MQTT是否在线
        private bool m_isOnline;

        /// <summary>
        /// Cleared when a switch command is accepted and set again by the token callback. While it
        /// is false, further taps do nothing and back navigation is refused, so only one switch
        /// operation runs at a time across all points.
        /// </summary>
        private bool m_switchesNumber = true;

        // 是否已经销毁了（解决跳转后调用方法BUG）
        private bool m_disposed;

        /// <summary>
        /// Zero makes PointInitAsync skip loading; otherwise it selects the points to fetch and the
        /// device opened in BasicInfoPage.
        /// </summary>
        private int m_deviceId;

        private string m_deviceName;

        /// <summary>
        /// Points keyed by Id, shared by the loader and the push handlers; the handlers update the
        /// same objects that were handed to the bound list.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_pointTionary = new ConcurrentDictionary<long, PointDataModel>();

        /// <summary>
        /// One cancellation source per point with a pending switch command. Cancelling it, by a
        /// push or by the timeout, runs the callback that removes the entry and clears the busy
        /// state.
        /// </summary>
        private readonly ConcurrentDictionary<long, global::System.Threading.CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, global::System.Threading.CancellationTokenSource>();

        /// <summary>
        /// 选择了哪一个模块数据
        /// </summary>
        private PointDataModel m_selectModel;

        /// <summary>
        /// 0 until the first load finishes, then 1; read and written with volatile access so
        /// subscriptions and loading are not repeated on each appearance.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// isOnline is captured once here; Switch_Tapped refuses commands while it is false, and
        /// nothing in this class refreshes it.
        /// </summary>
        public MQTTDevicePage(string name, int id, bool isOnline)
        {
            InitializeComponent();
            m_deviceId = id;
            m_deviceName = name;
            lblTitle.Text = name;
            m_isOnline = isOnline;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from HistoricalDataPage or BasicInfoPage finds the flag at 1 and keeps
            // the existing subscriptions and data.
            if (global::System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync();
                // The flag is set only after the await, once the point list has been bound.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            #region 数字量通知
            // Registered with LoginPage as the sender type, so only messages sent by a LoginPage
            // instance reach this handler.
            MessagingCenter.Subscribe<LoginPage, AgriIot.DataLogic.MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                // Work is posted to the main thread because it changes bound model objects. The
                // lock together with m_disposed keeps updates from running after the page has been
                // left.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_pointTionary.TryGetValue(model.PointId, out PointDataModel pointDataModel))
                                {
                                    // Digital values are turned into text with ToString, while the
                                    // analog handler assigns its value directly.
                                    pointDataModel.Value = model.Value.ToString();
                                    pointDataModel.UpdateTime = model.Time;
                                    // Clearing Switching1 and cancelling the point's token ends a
                                    // pending switch as soon as its new value arrives, without
                                    // waiting out the timeout. Cancel runs the registered
                                    // callback, which removes the entry and resets
                                    // m_switchesNumber.
                                    pointDataModel.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out global::System.Threading.CancellationTokenSource tokenSource))
                                    {
                                        tokenSource.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception while applying the update is shown to the user as
                                // a network problem and not rethrown.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
            #endregion
            #region 模拟量通知
            // Same flow as the digital handler, for the "Analog" message.
            MessagingCenter.Subscribe<LoginPage, AgriIot.DataLogic.MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_pointTionary.TryGetValue(model.PointId, out PointDataModel pointDataModel))
                                {
                                    pointDataModel.Value = model.Value;
                                    pointDataModel.UpdateTime = model.Time;
                                    pointDataModel.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out global::System.Threading.CancellationTokenSource tokenSource))
                                    {
                                        tokenSource.Cancel();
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
            #endregion
        }

        /// <summary>
        /// 获取点位数据
        /// </summary>
        /// <returns></returns>
        private async Task PointInitAsync()
        {
            if (m_deviceId != 0)
            {
                var result = await Api.ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);

                // Only Status 0 counts as success; any other status, or a null Result, leaves the
                // current list as it was with no message.
                if (result.Status == 0)
                {
                    var points = result.Result;
                    if (points != null)
                    {
                        // Clearing first makes a reload replace the previous points instead of
                        // adding to them.
                        m_pointTionary.Clear();
                        // i is the 1-based position of the point in the returned order; it picks
                        // the icon and becomes OrderNo.
                        int i = 1;
                        foreach (var item in points)
                        {
                            PointDataModel pointDataModel = new PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = item.UpdateTime
                            };
                            // Icons go by position, not by point type. For example, the 3rd point
                            // gets mqtt_PH.png like the 2nd, and the 6th shares bz_auto_open.png
                            // with the 5th. From the 12th on no case matches, so Image keeps its
                            // default.
                            switch (i)
                            {
                                case 1:
                                    pointDataModel.Image = "mqtt_ec.png";
                                    break;
                                case 2:
                                case 3:
                                    pointDataModel.Image = "mqtt_PH.png";
                                    break;
                                case 4:
                                    pointDataModel.Image = "plc_main_volt.png";
                                    break;
                                case 5:
                                case 6:
                                    pointDataModel.Image = "bz_auto_open.png";
                                    break;
                                case 7:
                                    pointDataModel.Image = "plc_shunshi.png";
                                    break;
                                case 8:
                                    pointDataModel.Image = "mqtt_suan.png";
                                    break;
                                case 9:
                                    pointDataModel.Image = "mqtt_A.png";
                                    break;
                                case 10:
                                    pointDataModel.Image = "mqtt_B.png";
                                    break;
                                case 11:
                                    pointDataModel.Image = "mqtt_C.png";
                                    break;
                            }
                            pointDataModel.OrderNo = i++;
                            // With a duplicate Id, TryAdd fails and the earlier point stays, but i
                            // has already advanced, leaving a gap in OrderNo.
                            m_pointTionary.TryAdd(pointDataModel.Id, pointDataModel);
                        }
                        
                        // A ConcurrentDictionary returns its Values in no set order, so sorting by
                        // OrderNo restores the API order. ToList hands the view a snapshot.
                        CvwPoints.ItemsSource = m_pointTionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Uses the same lock as the message handlers, so setting m_disposed cannot interleave
            // with a handler's update.
            lock (this)
            {
                // Leaving is refused while a switch command awaits confirmation.
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    // The handlers also check m_disposed themselves and do nothing once it is set.
                    MessagingCenter.Unsubscribe<MainTabbedPage, AgriIot.DataLogic.MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, AgriIot.DataLogic.MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    // Once set, a second tap on back does nothing.
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 历史数据
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            // The tapped Grid's BindingContext is the point it shows; any other sender or context
            // is ignored.
            var view = sender as Grid;
            if (view != null)
            {
                var item = view.BindingContext as PointDataModel;
                if (item != null)
                {
                    Navigation.PushAsync(new HistoricalDataPage(item.Id, item.Name, item.Unit));
                }
            }
        }

        /// <summary>
        /// 基础信息
        /// </summary>
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The page closes through
        /// base.OnBackButtonPressed only the first time it is left with no switch pending.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, AgriIot.DataLogic.MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, AgriIot.DataLogic.MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                }
                else
                {
                    // After the page has been marked disposed, further back presses are swallowed.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 水肥机点击事件
        /// </summary>
        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Levels above 3 may not switch; levels 3 and below continue.
            if (Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Taps while another switch is pending are ignored without a message.
            if (m_switchesNumber)
            {
                var stack = sender as StackLayout;
                if (stack != null)
                {
                    var item = stack.BindingContext as PointDataModel;
                    if (item != null)
                    {
                        if (m_isOnline)
                        {
                            //任务正在执行
                            if (item.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            }
                            else
                            {
                                // Sends the inverse of the current state: a point whose
                                // BooleanValue is true gets "0", otherwise "1".
                                var result = await Api.ApiClient.GetInstance().SetPointValueAsync(item.Id, item.BooleanValue ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    // The busy state is set only after the server accepts the
                                    // command. A rejected command shows result.Msg and leaves the
                                    // point usable.
                                    item.Switching1 = true;
                                    //超时时间
                                    m_switchesNumber = false;
                                    // The source cancels itself after 25000 ms, that is 25
                                    // seconds, unless a pushed value for this point cancels it
                                    // first.
                                    var tokenSource = new global::System.Threading.CancellationTokenSource(25000);
                                    m_tokenSources.TryAdd(item.Id, tokenSource);
                                    // The callback runs on whichever thread cancels: a timer
                                    // thread, or the main thread inside Cancel on a push. It
                                    // removes the source and posts the reset of both flags to the
                                    // main thread.
                                    tokenSource.Token.Register(() =>
                                    {
                                        m_tokenSources.TryRemove(item.Id, out global::System.Threading.CancellationTokenSource removedSource);
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            item.Switching1 = false;
                                            m_switchesNumber = true;
                                        });
                                    });
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                                }
                            }
                        }
                        else
                        {
                            // An offline device gets an alert and no command.
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
        }
    }
}
