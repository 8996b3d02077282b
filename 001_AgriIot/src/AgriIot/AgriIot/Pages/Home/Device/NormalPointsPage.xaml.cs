/*
 * Shows one device's monitoring points in a collection view and keeps their values current from
 * pushed messages. On the first appearance, the page subscribes to analog and digital push
 * messages and then loads the point list from the API. Each point goes into both the bound list
 * and a dictionary keyed by point id. The push handlers use that dictionary on the main thread to
 * update a point's value and time, clear Switching1, and cancel any token source registered for
 * that point. Leaving calls Unsubscribe for both messages and marks the page disposed, unless
 * m_switchCount is above zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Plugin.Badge.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NormalPointsPage : ContentPage
    {
        /// <summary>
        /// Set when the page is left. The back paths and push handlers check it under lock(this),
        /// so no later update or second pop happens.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// 0 until the first load completes, then 1; it is read and written with volatile
        /// operations.
        /// </summary>
        private int m_dataLoad = 0;

        private readonly int m_deviceId;
        /// <summary>
        /// While above zero, both back paths refuse to leave and show a "task running" alert.
        /// </summary>
        private int m_switchCount;
        private List<PointDataModel> m_pointDataList = new List<PointDataModel>();
        /// <summary>
        /// Holds the same PointDataModel instances as m_pointDataList, so a push update changes the
        /// object a list item is bound to.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// Cancellation sources per point id; a push for a point cancels that point's source if one
        /// is present.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        public NormalPointsPage(int id, string name)
        {
            InitializeComponent();
            m_deviceId = id;
            this.lblTitle.Text = name;
        }

        /// <summary>
        /// 当前页面显示
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //  同一页面只允许加载数据一次
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                //  注册推送
                AddNotify();

                //  读取设备监控点数据
                await PointInitAsync(m_deviceId);

                // Set only after the awaited load, so the subscription and load run on the first
                // appearance; returning from history or info pages skips both.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is blocked while switching tasks are counted, so their results still
                // reach this page.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (m_disposed == false)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    // Set inside the lock right after the non-awaited pop, so a second quick tap
                    // finds the flag set and does nothing.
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
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }

                if (m_disposed == false)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");

                    m_disposed = true;
                    // Only the first allowed press reaches the base handler; after m_disposed is
                    // set, the method falls through and returns true, consuming the press.
                    return base.OnBackButtonPressed();
                }
            }

            return true;
        }

        /// <summary>
        /// 注册推送
        /// </summary>
        private void AddNotify()
        {
            // Updates are queued onto the main thread because they change bound properties. Points
            // missing from the dictionary are ignored.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    lock (this)
                    {
                        if (m_disposed == false)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel temp))
                                {
                                    temp.Value = model.Value;
                                    temp.UpdateTime = model.Time;
                                    // A fresh value from the device ends the point's switching
                                    // state.
                                    temp.Switching1 = false;

                                    //  有开关量的任务则退出
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cancelToken))
                                    {
                                        // Cancels the point's pending source, so work observing
                                        // that token stops once the new value has arrived.
                                        cancelToken.Cancel();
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
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    lock (this)
                    {
                        if (m_disposed == false)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel temp))
                                {
                                    // Digital values are stored as text in the same Value property
                                    // as analog values.
                                    temp.Value = model.Value.ToString();
                                    temp.UpdateTime = model.Time;
                                    temp.Switching1 = false;

                                    //  有开关量的任务则退出
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cancelToken))
                                    {
                                        cancelToken.Cancel();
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
        }

        /// <summary>
        /// 读取设备的监控点数据
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            int height = 0;
            // Cleared first so a reload does not append duplicates.
            this.m_pointDataList.Clear();

            try
            {
                ArrayResult<IotPoint> devicePoint = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // Status 0 counts as success; any other status leaves ItemsSource unchanged.
                if (devicePoint.Status == 0)
                {
                    if (devicePoint.Result != null)
                    {
                        foreach (var point in devicePoint.Result)
                        {
                            // An unparsable update time is shown as "01-01 00:00:00"; parsable
                            // ones are reformatted to month-day and time.
                            var pointData = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = DateTime.TryParse(point.UpdateTime,
                                    out DateTime updateTime) ? updateTime.ToString("MM-dd HH:mm:ss") : "01-01 00:00:00"
                            };
                            m_pointDataList.Add(pointData);
                            // The indexer overwrites, so a duplicate id keeps the last model in
                            // the dictionary while the list holds both.
                            m_dictionary[pointData.Id] = pointData;
                        }
                    }
                    this.CvwPoints.ItemsSource = this.m_pointDataList;
                }
            }
            catch
            {
                // Any failure in the request or mapping ends here; the height is still set below
                // from whatever was added.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Three points per row, for example 7 points gives 7/3m = 2.33, ceiling 3, so the
            // height is 310; with no points it is 10.
            height = Decimal.ToInt32(Math.Ceiling(m_pointDataList.Count / 3m));
            this.CvwPoints.HeightRequest = (100 * height) + 10;
        }

        /// <summary>
        /// 查看历史数据
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            // Only a tapped Grid bound to a PointDataModel opens that point's history.
            if (sender is Grid item)
            {
                if (item.BindingContext is PointDataModel model)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Opens the basic info page for the same device id.
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }
    }
}
