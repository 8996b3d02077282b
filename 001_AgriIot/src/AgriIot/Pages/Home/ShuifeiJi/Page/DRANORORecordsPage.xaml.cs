/*
 * Shows the program irrigation records of one device for a chosen date range, and opens a record's
 * history page when a row is tapped. The first appearance of the page and the search button both
 * run the same request method, which refills a single shared record list and rebinds it to the
 * list view. A flag keeps the back button from popping the page more than once.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Home.ShuifeiJi.Page.Record;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANORORecordsPage
    {
        /// <summary>
        /// 0 until the first load has finished, then 1; it is read and written with Volatile.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Set once the back button has popped the page, so that later taps do nothing.
        /// </summary>
        private bool m_disposed;
        private int m_deviceId;
        /// <summary>
        /// One list instance is reused by every query: it is cleared and refilled, never replaced.
        /// </summary>
        private List<DRANOROProgramRecordSimpleModel> m_records = new List<DRANOROProgramRecordSimpleModel>();

        public DRANORORecordsPage(int id)
        {
            InitializeComponent();
            this.m_deviceId = id;

            // The default range is the last three days up to today, for example the 7th to the
            // 10th when today is the 10th.
            this.start_day.Date = DateTime.Now.AddDays(-3);
            this.end_day.Date = DateTime.Now;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only the first appearance loads data, so coming back from a history page keeps the
            // current results.
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                // 请求程序灌溉记录
                await RequestProgramRecordDatas();
                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together make several fast taps pop the page only once.
            lock (this)
            {
                if (this.m_disposed == false)
                {
                    this.Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 请求程序灌溉记录
        /// </summary>
        private async Task RequestProgramRecordDatas()
        {
            try
            {
                // 1.判断日期
                DateTime start = this.start_day.Date;
                DateTime end = this.end_day.Date;
                // Only a start date later than the end date is rejected, so a one-day range where
                // start equals end is allowed.
                if (start.CompareTo(end) > 0)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    DependencyService.Get<Serve.IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }

                // 2.清空旧数据
                this.m_records.Clear();

                // 3.请求数据
                ArrayResult<DRANOROProgramRecordSimple> result = await ApiClient.GetInstance()
                    .QueryDRANOROProgramRecordsAsync(this.m_deviceId,
                                                   start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));

                // 4.处理数据
                if (result.Status == 0)
                {
                    var dataArray = result.Result;
                    if (dataArray != null)
                    {
                        foreach (var data in dataArray)
                        {
                            DRANOROProgramRecordSimpleModel record = new DRANOROProgramRecordSimpleModel()
                            {
                                Id = data.Id,
                                Name = data.Name,
                                StartTime = data.StartTime,
                                EndTime = data.EndTime,
                                Span = data.Span,
                                Flow = data.Flow,
                                IrrigateMode = data.IrrigateMode,
                                StopReason = data.StopReason,
                                DesignFlow = data.DesignFlow,
                                Humidity = data.Humidity,
                                UseFormula = data.UseFormula
                            };
                            this.m_records.Add(record);
                        }

                        //-------------------------------------------
                        // 刷新回显
                        this.lvw_alarm.ItemsSource = null;
                        this.lvw_alarm.ItemsSource = this.m_records;

                        // The height fits every row, for example 5 records × a row height of 60
                        // gives 300.
                        this.lvw_alarm.HeightRequest = this.m_records.Count * this.lvw_alarm.RowHeight;
                    }
                }
                else
                {
                    //ReSharper disable once PossibleNullReferenceException
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // ReSharper disable once PossibleNullReferenceException
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 列表项点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvw_alarm_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DRANOROProgramRecordSimpleModel item = e.SelectedItem as DRANOROProgramRecordSimpleModel;
            // Clearing the selection raises this event again with a null item, which this check
            // ignores, and lets the same row be tapped again later.
            if (item != null)
            {
                this.Navigation.PushAsync(new DRANOROHistoryDataPage(item.Id,item.Name));
                this.lvw_alarm.SelectedItem = null;
            }
        }

        /// <summary>
        /// 查询历史记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SearchRecord_Click(object sender, EventArgs e)
        {
            // Searching runs the request again with the dates now picked, whatever the load flag
            // holds.
            await RequestProgramRecordDatas();
        }
    }
}
