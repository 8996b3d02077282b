/*
 * Shows one device's points and lets the user switch two sets of start and stop points, keeping
 * values live from pushed messages. On first appearance it subscribes to analog and digital
 * pushes, then loads the points, sorts them by name into a bound model, and indexes every point by
 * id in m_dictionary so pushes can update it. A switch tap writes opposite values to a start point
 * and its stop partner; each accepted write is counted in m_switchCount and holds a 25-second
 * CancellationTokenSource that a matching digital push or the timeout cancels. Leaving is refused
 * while any write is pending; otherwise it unsubscribes and marks the page disposed.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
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
    public partial class BengFangKZPage : ContentPage
    {
        /// <summary>
        /// Keeps the id for loading points and for the info page; the name goes to both the title
        /// label and a field.
        /// </summary>
        public BengFangKZPage(string name, int id)
        {
            InitializeComponent();

            this.lblTitle.Text = name;
            this.m_deviceName = name;
            m_deviceId = id;
        }


        /// <summary>
        /// Loads only once: m_dataLoad stays 0 until PointInitAsync returns, so coming back from a
        /// pushed page does not reload, and Switch_Toggled ignores taps until then. PointInitAsync
        /// catches its own errors, so the flag is set to 1 even after a failed load. Subscribing
        /// before the await means pushes during the load are handled, but they change a point only
        /// once it is in m_dictionary.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                this.AddNotify();
                await this.PointInitAsync(m_deviceId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// Pending writes keyed by point id; each entry is removed by its own token callback when a
        /// confirming digital push or the 25-second timeout cancels it.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Every loaded point by id, including phase and start/stop points that are not listed
        /// rows, so a push can reach any of them.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();

        private void AddNotify()
        {
            // Analog pushes store value and time for a known point on the main thread and rerun
            // the run-mode check; unknown ids are ignored, and pending writes are never cancelled
            // here.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The lock pairs with the back handlers so a push is not applied while the
                    // page is being marked disposed; m_disposed skips pushes that were queued
                    // before unsubscribing.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue((long)model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    this.UpdateHandleOrAuto(point);
                                }
                            }
                            catch
                            {
                                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }


                });
            });
            // Digital pushes confirm a write: besides storing the value they clear Switching1 and
            // cancel the point's pending token, whose callback then decrements m_switchCount and
            // stops the indicators.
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
                                if (m_dictionary.TryGetValue((long)model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value.ToString();
                                    point.UpdateTime = model.Time;
                                    point.Switching1 = false;
                                    if (m_tokenSources.TryGetValue((long)model.PointId, out CancellationTokenSource cts))
                                    {
                                        // Cancel runs the registered callback synchronously on
                                        // this thread, so the entry leaves m_tokenSources while
                                        // still inside the lock.
                                        cts.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }


                });
            });
        }
        /// <summary>
        /// Header back button; blocked while m_switchCount shows writes awaiting confirmation.
        /// PopAsync is not awaited, and m_disposed is set in the same lock so queued pushes stop
        /// touching the page.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    this.Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }

        }
        /// <summary>
        /// Only the point whose name equals the literal below matters: true disables stack_control,
        /// false enables it again; every other point is ignored.
        /// </summary>
        private void UpdateHandleOrAuto(PointDataModel model)
        {
            if (model.Name.Equals("运行模式"))
            {
                if (model.BooleanValue)
                {
                    stack_control.IsEnabled = false;
                }
                else
                {
                    stack_control.IsEnabled = true;
                }

            }
        }
        /// <summary>
        /// Returning true swallows the hardware press. That happens while writes are pending and on
        /// any press after the page is already marked disposed; only a press in the idle,
        /// undisposed state unsubscribes and lets base navigation run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    this.m_disposed = true;
                    return base.OnBackButtonPressed();
                };
            }
            return true;
        }
        /// <summary>
        /// Opens the history of the tapped row's point; rows whose BindingContext is not a
        /// PointDataModel do nothing.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is PointDataModel model)
                {
                    this.Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new BasicInfoPage(this.m_deviceId));
        }
        /// <summary>
        /// Taps are ignored until the first load ends. Each of the four grids maps to one start or
        /// stop point plus the opposite point of the same set, and that set's indicator starts
        /// before any request.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            if (sender is Xamarin.Forms.Grid grid)
            {
                if (grid.BindingContext is BengFangBingModel model)
                {

                    PointDataModel point = null;
                    PointDataModel otherModel = null;
                    if (grid == this.sw_open_1)
                    {
                        this.indicator_1.IsRunning = true;
                        point = model.OneElecOpenModel;
                        otherModel = this.OneModelClose;
                    }
                    else if (grid == this.sw_close_1)
                    {
                        this.indicator_1.IsRunning = true;
                        point = model.OneElecCloseModel;
                        otherModel = this.OneModelOpen;
                    }
                    else if (grid == this.sw_open_2)
                    {
                        this.indicator_2.IsRunning = true;
                        point = model.TwoElecOpenModel;
                        otherModel = this.TwoModelClose;
                    }
                    else if (grid == this.sw_close_2)
                    {
                        this.indicator_2.IsRunning = true;
                        point = model.TwoElecCloseModel;
                        otherModel = this.TwoModelOpen;
                    }
                    if (point != null)
                    {
                        // Writes the inverse of the tapped point's current value to it, then the
                        // opposite to its partner, in that order. Example: tapping sw_open_1 while
                        // OneElecOpenModel reads true sends 0 to it and 1 to OneModelClose; each
                        // accepted write adds one to m_switchCount, so leaving stays blocked until
                        // both are confirmed or time out.
                        if (point.BooleanValue)
                        {
                            await RequestOpenClose(point, false);
                            await RequestOpenClose(otherModel, true);
                        }
                        else
                        {
                            await RequestOpenClose(point, true);
                            await RequestOpenClose(otherModel, false);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Names are matched in a fixed order: within each numbered set, phase checks come first,
        /// then start, then stop, and only a name exactly equal to the set's name becomes a row;
        /// other names in the set stay in m_dictionary without a row. Names outside both sets
        /// become rows directly.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            var retModel = new BengFangBingModel();
            try
            {
                // Cleared first so a repeated load keeps no stale ids; TryAdd later keeps the
                // first point if the API returns a duplicate id.
                m_dictionary.Clear();
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // A non-zero status or null array still binds an empty model; an exception skips
                // the binding and only shows the alert.
                if (result.Status == 0)
                {
                    IotPoint[] array = result.Result;
                    if (array != null)
                    {
                        PointDataModel electricA1 = null;
                        PointDataModel electricB1 = null;
                        PointDataModel electricC1 = null;

                        PointDataModel electricA2 = null;
                        PointDataModel electricB2 = null;
                        PointDataModel electricC2 = null;
                        var list = new List<PointDataModel>();
                        PointDataModel model;
                        foreach (var item in array)
                        {
                            // UpdateTime is re-parsed with Convert.ToDateTime, so an unparsable
                            // string throws and ends the whole load in the catch below.
                            model = new PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            if (item.Name.Contains("1号电机"))
                            {
                                if (item.Name.Contains("A相"))
                                {
                                    electricA1 = model;
                                }
                                else if (item.Name.Contains("B相"))
                                {
                                    electricB1 = model;
                                }
                                else if (item.Name.Contains("C相"))
                                {
                                    electricC1 = model;
                                }
                                else if (item.Name.Contains("启动"))
                                {
                                    this.OneModelOpen = model;
                                }
                                else if (item.Name.Contains("停止"))
                                {
                                    this.OneModelClose = model;
                                }
                                else if (item.Name.Equals("1号电机"))
                                {
                                    list.Add(model);
                                }
                            }
                            else if (item.Name.Contains("2号电机"))
                            {
                                if (item.Name.Contains("A相"))
                                {
                                    electricA2 = model;
                                }
                                else if (item.Name.Contains("B相"))
                                {
                                    electricB2 = model;
                                }
                                else if (item.Name.Contains("C相"))
                                {
                                    electricC2 = model;
                                }
                                else if (item.Name.Contains("启动"))
                                {
                                    this.TwoModelOpen = model;
                                }
                                else if (item.Name.Contains("停止"))
                                {
                                    this.TwoModelClose = model;
                                }
                                else if (item.Name.Equals("2号电机"))
                                {
                                    list.Add(model);
                                }
                            }
                            else if (item.Name.Equals("运行模式"))
                            {
                                // Applied during load so stack_control starts in the right state
                                // before any push arrives.
                                this.UpdateHandleOrAuto(model);
                                list.Add(model);
                            }
                            else
                            {
                                list.Add(model);
                            }
                            m_dictionary.TryAdd(model.Id, model);
                        }
                        // Two synthetic rows group each set's three phase points; the rows
                        // themselves are not in m_dictionary, but the phase objects they reference
                        // are, so pushes change those objects. A phase that was not found leaves
                        // its slot null.
                        list.Add(new PointDataModel
                        {
                            Name = "1号电机电流",
                            PointA = electricA1,
                            PointB = electricB1,
                            PointC = electricC1
                        });
                        list.Add(new PointDataModel
                        {
                            Name = "2号电机电流",
                            PointA = electricA2,
                            PointB = electricB2,
                            PointC = electricC2
                        });
                        retModel.NormalModel = list;
                        // The same objects are kept in fields so Switch_Toggled can find each
                        // write's partner point.
                        retModel.OneElecOpenModel = this.OneModelOpen;
                        retModel.OneElecCloseModel = this.OneModelClose;
                        retModel.TwoElecOpenModel = this.TwoModelOpen;
                        retModel.TwoElecCloseModel = this.TwoModelClose;
                    }
                }
                this.BindingContext = retModel;
            }
            catch
            {
                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Sends one write and, if the server accepts it, tracks it until confirmation. Users with
        /// Level above 3 get an awaited alert and nothing is sent; since Switch_Toggled calls this
        /// twice, the alert appears once per call.
        /// </summary>
        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                string value = "0";
                if (bValue)
                {
                    value = "1";
                }

                Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                if (result.Status == 0)
                {
                    // Counted only after the server accepts; the token callback decrements it, so
                    // each accepted write blocks leaving for at most 25 seconds.
                    Interlocked.Increment(ref m_switchCount);
                    this.indicator_1.IsRunning = true;
                    this.indicator_2.IsRunning = true;
                    var cts = new CancellationTokenSource(25000);
                    // Keyed by point id so the Digital handler can cancel it when the device
                    // reports the new value.
                    this.m_tokenSources.TryAdd(point.Id, cts);
                    // Runs either on Cancel from the Digital handler or on the timeout's timer
                    // thread, hence the interlocked decrement and the dispatch to the main thread
                    // for the indicators.
                    cts.Token.Register(new Action(() =>
                    {
                        m_tokenSources.TryRemove(point.Id, out _);
                        Interlocked.Decrement(ref m_switchCount);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            this.indicator_1.IsRunning = false;
                            this.indicator_2.IsRunning = false;
                        });
                    }));
                }
                else
                {
                    // A rejected write stops both indicators even if another write is still
                    // pending, and shows the server's message.
                    this.indicator_1.IsRunning = false;
                    this.indicator_2.IsRunning = false;
                    DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                this.indicator_1.IsRunning = false;
                this.indicator_2.IsRunning = false;
                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("修改失败");
            }
        }



        private string m_deviceName;
        private int m_deviceId;
        /// <summary>
        /// Set once the subscriptions are removed; push handlers and back handlers check it under
        /// the lock.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Number of accepted writes still awaiting a digital push or timeout; changed only through
        /// Interlocked.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Used as a 0/1 flag through volatile reads and writes: 1 once the first load has
        /// finished.
        /// </summary>
        private int m_dataLoad;
        private PointDataModel OneModelClose;
        private PointDataModel TwoModelClose;
        private PointDataModel OneModelOpen;
        private PointDataModel TwoModelOpen;
    }
}
