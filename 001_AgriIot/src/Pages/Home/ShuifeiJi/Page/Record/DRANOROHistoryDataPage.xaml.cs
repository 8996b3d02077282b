/*
 * Shows one program record's details on two tabs: a list of valve statistics, and a fertilizer
 * chart with EC and PH curves and their averages. On first appearance, OnAppearing installs a
 * two-tab PatrolViewModel and loads the selected tab. Later tab changes go through the view model
 * to UpdateListView, which switches which views are visible. It requests data only while that
 * tab's cache is still empty. Both request methods query ApiClient by m_recordId, alert on a
 * nonzero status or an exception, and then hide the loading indicator.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
using AgriIot.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Record
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANOROHistoryDataPage : ContentPage
    {
        /// <summary>
        /// Set under a lock once back navigation has been requested, so repeated taps pop the page
        /// only once.
        /// </summary>
        bool m_disposed;
        /// <summary>
        /// 0 until the first OnAppearing has set up the page; afterwards it is 1, so returning to
        /// this page keeps the existing binding context and cached data.
        /// </summary>
        int m_dataLoad;

        readonly string m_recordId;
        /// <summary>
        /// One point list per chart line: index 0 holds EC and index 1 holds PH. It stays null
        /// until the chart tab has loaded successfully, which is what UpdateListView checks.
        /// </summary>
        List<DataValue>[] m_historyArray;
        int m_lineCount = 2;

        /// <summary>
        /// Cache of valve statistics, also used directly as lvw_valve's ItemsSource; an empty list
        /// means the data still needs to be fetched.
        /// </summary>
        List<DRANOROValveStatistic> m_recordValveStatis = new List<DRANOROValveStatistic>();
        public DRANOROHistoryDataPage(string recordId, string name)
        {
            InitializeComponent();

            m_recordId = recordId;
            lbl_title.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                var bindingContext = new PatrolViewModel("阀门运行记录", "配肥曲线");
                BindingContext = bindingContext;
                // Loads whichever tab the new view model starts on.
                UpdateListView(bindingContext.CurrentSelectTypeId);

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    // PopAsync is not awaited; the flag below is set straight after it starts.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void collect_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is used; a selection that is not a ConditionName is
            // ignored.
            var first = e.CurrentSelection.FirstOrDefault() as ConditionName;
            if(first != null)
            {
                var pageModel = BindingContext as PatrolViewModel;
                if(pageModel != null)
                {
                    // The item's Id is cast to the tab enum, so ids must match
                    // Task_Condition_TypeEnum values.
                    pageModel.ChangeCollectionStatus((Task_Condition_TypeEnum)first.Id);
                    UpdateListView(pageModel.CurrentSelectTypeId);
                }
            }
        }

        async void UpdateListView(Task_Condition_TypeEnum taskType)
        {
            switch (taskType)
            {
                case Task_Condition_TypeEnum.Task_Seg_First:
                    {
                        chartView.IsVisible = false;
                        grid_average.IsVisible = false;
                        lvw_valve.IsVisible = true;

                        // If an earlier request returned no records, the list is still empty, so
                        // coming back to this tab requests them again.
                        if (m_recordValveStatis.Count == 0)
                        {
                            await RequestProgramRecordListDatas();
                        }
                    }
                    break;

                case Task_Condition_TypeEnum.Task_Seg_Second:
                    {
                        chartView.IsVisible = true;
                        grid_average.IsVisible = true;
                        lvw_valve.IsVisible = false;
                        // m_historyArray is only assigned when the plot result is non-null, so a
                        // null result leads to a new request on the next visit.
                        if (m_historyArray == null || m_historyArray.Length == 0)
                        {
                            await RequestProgramHistoryDataAsync();
                        }
                    }
                    break;
            }
        }

        async Task RequestProgramRecordListDatas()
        {
            try
            {
                // Cleared first so that a repeated request replaces the cached records instead of
                // appending to them.
                m_recordValveStatis.Clear();

                EntityResult<DRANOROProgramRecordDetail> result = await ApiClient.GetInstance().QueryDRANOROProgramRecordDetailAsync(m_recordId);
                if (result.Status == 0)
                {
                    var detail = result.Result;
                    if (detail != null && detail.ValveRecords != null && detail.ValveRecords.Length > 0)
                    {
                        m_recordValveStatis.AddRange(detail.ValveRecords);

                        //手动更新listview数据
                        lvw_valve.ItemsSource = null;
                        // Resetting to null first makes the ListView read the List again, because
                        // a plain List raises no change notifications.
                        lvw_valve.ItemsSource = m_recordValveStatis;
                    }
                }
                else
                {
                    // A nonzero status means the server rejected the request; its message is shown
                    // and the cache stays empty.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Runs after both success and failure, so the indicator is hidden either way.
            this.indicator.IsRunning = false;
            this.indicator.IsVisible = false;
        }

        async Task RequestProgramHistoryDataAsync()
        {
            try
            {
                EntityResult<DRANOROFertilizerPlot> result = await ApiClient.GetInstance().QueryFertilizerPlotAsync(m_recordId);
                if (result.Status == 0)
                {
                    var values = result.Result;
                    if (values == null)
                    {
                        this.indicator.IsRunning = false;
                        this.indicator.IsVisible = false;
                        return;
                    }

                    // Allocated again on each successful call; m_lineCount sets the number of
                    // lines, which is two here for EC and PH.
                    m_historyArray = new List<DataValue>[m_lineCount];
                    for (int i = 0; i < m_lineCount; i++)
                    {
                        m_historyArray[i] = new List<DataValue>();
                    }

                    // The sums include only values that parse, but the averages below divide by
                    // the full array length. For example, "7.0", "x" and "5.0" give 12 / 3 = 4.00.
                    float avg_ec = 0.0f; float num;
                    foreach (DRANORODataRecord item in values.EcData)
                    {
                        if (float.TryParse(item.Value, out num))
                        {
                            avg_ec += num;
                            m_historyArray[0].Add(new DataValue { Value = num, Time = item.Time });
                        }
                    }

                    float avg_ph = 0.0f;
                    foreach (DRANORODataRecord item in values.PhData)
                    {
                        if (float.TryParse(item.Value, out num))
                        {
                            avg_ph += num;
                            m_historyArray[1].Add(new DataValue { Value = num, Time = item.Time });
                        }
                    }

                    //更新主线程
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // Each average stays 0 when its series is null or empty, which avoids
                        // dividing by zero.
                        float ec = 0.0f;
                        float ph = 0.0f;
                        if (values.EcData != null && values.EcData.Length != 0)
                            ec = avg_ec / values.EcData.Length;
                        if (values.PhData != null && values.PhData.Length != 0)
                            ph = avg_ph / values.PhData.Length;

                        lbl_ec.Text = ec.ToString("F2");
                        lbl_ph.Text = ph.ToString("F2");
                        chartView.LimitCharts(values);
                        // The chart limit is the larger of the two set points. For example, PhSet
                        // 7.5 and EcSet 2.0 give 7.5.
                        var max = values.PhSet > values.EcSet ? values.PhSet : values.EcSet;
                        float limmitVal;
                        // The limit is found by parsing its text form. If that fails, only
                        // LimitCharts has been applied and no curves are drawn.
                        if (float.TryParse(max.ToString(), out limmitVal))
                        {
                            chartView.MoreCharts(m_historyArray,
                                new List<string> { "EC", "PH" },
                                limmitVal);
                        }
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            this.indicator.IsRunning = false;
            this.indicator.IsVisible = false;
        }
    }
}
