/*
 * Shows the history of one point over a date range as a chart, a list and a summary. The first
 * appearance loads data once, and after that each change to either date picker reloads it.
 * UpdateDataAsync fetches the values and converts "开"/"关" to 1/0 and any other value to a number
 * for the chart. It then shows either maximum, minimum and average for numeric values, or total
 * open time for on/off values. The running statistics fields are reset at the start of every
 * successful load.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalDataPage : ContentPage
    {
        private readonly long m_pointId;
        private readonly string m_name;
        /// <summary>
        /// 对象释放
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 单位
        /// </summary>
        private readonly string m_nuit;
        /// <summary>
        /// Stays 0 until the first load has finished and is then set to 1, so later appearances
        /// skip reloading.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// MaxValue and MinValue start at opposite extremes, so the first compared value replaces
        /// both.
        /// </summary>
        double MaxValue = double.MinValue;
        double MinValue = double.MaxValue;
        double SumValue;

        public HistoricalDataPage(long pointId, string name, string unit)
        {
            InitializeComponent();
            m_pointId = pointId;
            m_name = name;
            this.Title = m_name;
            m_nuit = unit;
            this.lblTitle.Text = m_name;
            this.lvwData.ItemsSource = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await IntializeAsync();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task IntializeAsync()
        {
            // This runs before the DateSelected handlers are attached, so setting the end date
            // here does not start a second load.
            this.dpEndDate.Date = DateTime.Now.AddDays(1);
            await UpdateDataAsync();
            // Handlers are attached only after the first load, so user date changes never overlap
            // that load.
            dpStartDate.DateSelected += DatePicker_Selected;
            dpEndDate.DateSelected += DatePicker_Selected;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make repeated back taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {

            if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }
            // Both dates become TimeSpans of their ticks, and Duration makes the difference
            // positive whichever date is later.
            TimeSpan ts1 = new TimeSpan(dpStartDate.Date.Ticks);
            TimeSpan ts2 = new TimeSpan(dpEndDate.Date.Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            // Only whole days count, so a 30-day span is allowed and a 31-day span is rejected.
            if (ts.Days > 30)
            {
                DependencyService.Get<IMessage>().ShortAlert("历史数据查询不超过1个月");
                return;
            }
            await UpdateDataAsync();
        }

        private async Task UpdateDataAsync()
        {

            try
            {
                var dataValues = await ApiClient.GetInstance()
                    .GetPointHistAsync(m_pointId, dpStartDate.Date.ToString("yyyy-MM-dd"),
                        dpEndDate.Date.ToString("yyyy-MM-dd"));
                // Only a successful, non-empty result is processed; every other case falls to the
                // reset branch.
                if (dataValues.Status == 0 && dataValues.Result != null && dataValues.Result.Length > 0)
                {
                    MaxValue = double.MinValue;
                    MinValue = double.MaxValue;
                    SumValue = 0;
                    var pointValues = new List<PointValue>();
                    pointValues.AddRange(dataValues.Result);
                    var tmpValue = new DataValue[dataValues.Result.Length];

                    int y = 0;
                    foreach (var point in dataValues.Result)
                    {
                        // Convert.ToSingle throws on any value that is neither "开", "关" nor
                        // numeric, and the catch below turns that into the network alert.
                        tmpValue[y++] = new DataValue
                        {
                            Time = point.Time,
                            Value = point.Value == "开" ? 1 : (point.Value == "关" ? 0 : Convert.ToSingle(point.Value))
                        };
                        // Visibility is set for every point, so the panel that stays visible is
                        // chosen by the last point in the result.
                        if (point.Value == "开" || point.Value == "关")
                        {
                            this.AnalogPointDataInfo.IsVisible = false;
                            this.DigtialPointDataInfo.IsVisible = true;
                            MaxValue = 1;
                            MinValue = 0;

                        }
                        else
                        {
                            this.AnalogPointDataInfo.IsVisible = true;
                            this.DigtialPointDataInfo.IsVisible = false;
                            if (double.TryParse(point.Value, out double doubleValue))
                            {
                                // The first nonzero value seeds both extremes; a leading 0 instead
                                // updates both through the comparisons below.
                                if (doubleValue != 0 && MaxValue == double.MinValue && MinValue == double.MaxValue)
                                {
                                    MaxValue = doubleValue;
                                    MinValue = doubleValue;
                                }
                                if (MinValue > doubleValue) MinValue = doubleValue;
                                if (MaxValue < doubleValue) MaxValue = doubleValue;
                                SumValue += doubleValue;
                            }
                        }
                    }

                    if (AnalogPointDataInfo.IsVisible)
                    {
                        // The sum covers only parsed values but is divided by the full result
                        // count, so unparsed entries lower the average.
                        SumValue = SumValue / dataValues.Result.Length;
                        lblAverage.Text = SumValue.ToString("#0.00") + m_nuit;
                        lblMax.Text = $"{MaxValue}{m_nuit}";
                        lblMin.Text = $"{MinValue}{m_nuit}";
                    }
                    if (DigtialPointDataInfo.IsVisible)
                    {
                        if (tmpValue.Length == 0)
                        {
                            lblOpenSpan.Text = "0小时0分钟";
                        }
                        else if (tmpValue.Length == 1)
                        {
                            if (tmpValue[0].Value == 0)
                            {
                                lblOpenSpan.Text = "0小时0分钟";
                            }
                            else if (tmpValue[0].Value == 1)
                            {
                                // With one "open" point, the open time runs from that point's time
                                // to the end date; only hours and minutes are shown.
                                var etime = DateTimeUtility.ParseToDateValue(dpEndDate.Date);
                                var stime = DateTimeUtility.ParseToDateValue(tmpValue[0].Time);
                                var iTime = etime - stime;
                                lblOpenSpan.Text = string.Format("{0}小时{1}分钟", iTime.Value.Hours, iTime.Value.Minutes);
                            }
                        }
                        else
                        {
                            // The accumulation starts at the start date and walks the array from
                            // its last element to its first.
                            var iTime = new TimeSpan(0);
                            DateTime? tmpTime = DateTimeUtility.ParseToDateValue(dpStartDate.Date);
                            DateTime sTime = tmpTime.Value;
                            bool bcontinue = false;
                            // A 1 starts an open interval at its time, and the next 0 met closes
                            // it. Example for [0 at 12:00, 1 at 10:00]: index 1 starts at 10:00
                            // and index 0 adds 2 hours. Intervals come out positive when results
                            // are ordered newest first.
                            for (int i = tmpValue.Length - 1; i >= 0; i--)
                            {
                                if (tmpValue[i].Value == 1 && !bcontinue)
                                {
                                    bcontinue = true;
                                    tmpTime = DateTimeUtility.ParseToDateValue(tmpValue[i].Time);
                                    sTime = tmpTime.Value;
                                }
                                if (bcontinue && tmpValue[i].Value == 0)
                                {
                                    tmpTime = DateTimeUtility.ParseToDateValue(tmpValue[i].Time);
                                    iTime = iTime.Add(tmpTime.Value - sTime);
                                    bcontinue = false;
                                }
                            }

                            // If the first element is still open, the interval is closed at the
                            // current time.
                            if (tmpValue[0].Value == 1)
                            {
                                iTime = iTime.Add(DateTime.Now - sTime);
                            }
                            lblOpenSpan.Text = string.Format("{0}天{1}小时{2}分钟", iTime.Days, iTime.Hours, iTime.Minutes);
                        }
                    }
                    // The chart and the list are updated on the main thread together, after all
                    // the labels have been set.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        chartView.Chart(tmpValue);
                        this.lvwData.ItemsSource = pointValues;
                    });
                }
                else
                {
                    // An empty or failed result clears the chart and the list and shows 0 for each
                    // statistic.
                    this.chartView.Chart(null);
                    this.lvwData.ItemsSource = null;
                    lblMax.Text = "0";
                    lblMin.Text = "0";
                    lblAverage.Text = "0";
                }
            }
            catch (Exception)
            {
                // A failure hides the busy indicator and shows the network alert instead of
                // updating any data.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // The indicator is also hidden after the data and empty paths, so every path ends with
            // it stopped.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }
    }
}
