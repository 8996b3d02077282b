/*
 * Shows the readings of one statistics item as a list and a running total, for one of three query
 * modes: a date range, a single day, or a month. The mode is picked from an overlay list opened by
 * focusing one_entry_ld2, and UpdateSelectModel switches which input grid, header and list view
 * are visible. Data is fetched only when InitData runs, from the constructor or the save button,
 * and InitData sends the request for the current m_selectIndex. Day results go to m_timeValueList
 * and listview_day, while month and range results share m_dayValueList and listview_month_span.
 */
using AgriIot.Api.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticDetailPage : ContentPage
    {
        /// <summary>
        /// Set after the first back tap so that PopAsync runs at most once; it is never reset.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Maps each mode constant to the label shown in the condition picker; key 3 (year) has no
        /// entry, so that mode cannot be picked from the list.
        /// </summary>
        private ConcurrentDictionary<int, DataLogic.ConditionName> m_modelDict = new ConcurrentDictionary<int, DataLogic.ConditionName>();

        /// <summary>
        /// The item being shown: its Id is sent with every request and its Unit is stamped on every
        /// returned value and appended to the total.
        /// </summary>
        private Api.Models.Statistics m_statistics;

        /// <summary>
        /// Mode codes used as m_selectIndex and as keys of m_modelDict; 0 (date range) is the
        /// starting mode.
        /// </summary>
        public const int Con_one_year = 3;
        public const int Con_two_month = 2;
        public const int Con_three_day = 1;
        public const int Con_four_datespan = 0;

        int m_selectIndex = 0;

        /// <summary>
        /// Reused across requests and bound directly as ItemsSource, so each fetch clears and
        /// refills them rather than allocating new lists.
        /// </summary>
        List<Api.Models.DayValue> m_dayValueList = new List<DayValue>();
        List<Api.Models.TimeValue> m_timeValueList = new List<TimeValue>();


        public DataStatisticDetailPage(Api.Models.Statistics model)
        {
            InitializeComponent();

            this.m_statistics = model;

            // Keys must stay 0, 1, 2 with no gaps, because the picker's tapped item index is taken
            // as the mode code.
            m_modelDict.TryAdd(0, new DataLogic.ConditionName() { Id = 0, Name = "时间段统计" });
            m_modelDict.TryAdd(2, new DataLogic.ConditionName() { Id = 2, Name = "月统计" });
            m_modelDict.TryAdd(1, new DataLogic.ConditionName() { Id = 1, Name = "日统计" });

            BindingContext = model;

            // Default range is the last three days, which the initial date-range query uses.
            start_day.Date = DateTime.Now.AddDays(-3);
            end_day.Date = DateTime.Now;

            // Not awaited: the constructor returns while the first range query runs, and any
            // failure is absorbed inside InitData and the fetch methods.
            InitData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resets the day picker on every appearance, so returning from a sub page changes the
            // date the next day query uses.
            picker_day.Date = DateTime.Now;

            // clearList is false so returning from a sub page keeps the list already shown.
            UpdateSelectModel(m_selectIndex, false);
        }

        /// 退出到前一界面
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock plus flag guard against a double tap pushing two PopAsync calls.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Sets visibility of grids, headers and lists for typeIndex, clears the no-data flag and
        /// total, and shows the mode's label in one_entry_ld2. With clearList true the visible list
        /// is emptied so old results are not shown under a newly chosen mode.
        /// </summary>
        private void UpdateSelectModel(int typeIndex, bool clearList)
        {
            switch (typeIndex)
            {
                // Year mode leaves both headers as they were and leaves lbl_nodata and
                // one_entry_ld2 untouched apart from the reset below, since m_modelDict has no key
                // 3.
                case Con_one_year:
                    grid_year.IsVisible = true;
                    grid_month.IsVisible = false;
                    grid_day.IsVisible = false;
                    grid_times.IsVisible = false;

                    listview_day.IsVisible = false;
                    listview_month_span.IsVisible = false;
                    break;

                case Con_two_month:
                    grid_year.IsVisible = false;
                    grid_month.IsVisible = true;
                    grid_day.IsVisible = false;
                    grid_times.IsVisible = false;

                    month_timespan_header.IsVisible = true;
                    day_header.IsVisible = false;

                    listview_day.IsVisible = false;
                    listview_month_span.IsVisible = true;
                    if (clearList)
                    {
                        listview_month_span.ItemsSource = null;
                    }
                    break;

                case Con_three_day:
                    grid_year.IsVisible = false;
                    grid_month.IsVisible = false;
                    grid_day.IsVisible = true;
                    grid_times.IsVisible = false;

                    month_timespan_header.IsVisible = false;
                    day_header.IsVisible = true;

                    listview_day.IsVisible = true;
                    if (clearList)
                    {
                        listview_day.ItemsSource = null;
                    }
                    listview_month_span.IsVisible = false;
                    break;
                case Con_four_datespan:
                    grid_year.IsVisible = false;
                    grid_month.IsVisible = false;
                    grid_day.IsVisible = false;
                    grid_times.IsVisible = true;

                    month_timespan_header.IsVisible = true;
                    day_header.IsVisible = false;

                    listview_day.IsVisible = false;
                    listview_month_span.IsVisible = true;
                    if (clearList)
                    {
                        listview_month_span.ItemsSource = null;
                    }
                    break;
            }
            // Cleared on every mode switch; only a later fetch sets the total or the no-data label
            // again.
            lbl_nodata.IsVisible = false;
            lbl_acount.Text = "";

            if (typeIndex >= 0)
            {
                DataLogic.ConditionName model;
                // For a key with no entry, such as 3, model stays null and the entry keeps its
                // previous text.
                m_modelDict.TryGetValue(typeIndex, out model);
                if (model != null)
                {
                    one_entry_ld2.Text = model.Name;
                }
            }

        }

        /// <summary>
        /// Tapping the dimmed background closes the condition overlay without changing the mode.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionDataView(false);
        }

        /// <summary>
        /// The only user action that reloads data after a mode or date change; picking a mode alone
        /// just changes the layout.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await InitData();
        }

        private async Task InitData()
        {
            try
            {
                // Both lists are cleared whatever the mode, but the list views are not rebound
                // here, so they keep showing rows until a fetch rebinds them.
                m_timeValueList.Clear();
                m_dayValueList.Clear();
                switch (m_selectIndex)
                {
                    // Year mode sends no request.
                    case Con_one_year:

                        break;
                    case Con_two_month:
                        var d1 = this.picker_month.Date;

                        await GetStatisticDataMonth(m_statistics.Id, d1.Year, d1.Month);

                        break;
                    case Con_three_day:
                        var d2 = this.picker_day.Date;

                        await GetStatisticDataDay(m_statistics.Id, d2.ToString("yyyy-MM-dd "));
                        break;

                    case Con_four_datespan:
                        var d3 = this.start_day.Date;
                        var d4 = this.end_day.Date;
                        // A start date later than the end date is rejected with a message and no
                        // request is sent; equal dates are allowed.
                        if (d3.CompareTo(d4) > 0)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("开始时间不能大于结束时间");
                            return;
                        }

                        await GetStatisticDataDateSpan(m_statistics.Id, d3.ToString("yyyy-MM-dd"), d4.ToString("yyyy-MM-dd"));
                        break;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Fetches hourly or time-point values for one day, stamps each with the item's unit and
        /// shows them with their sum. Status 0 means success, -2 means the login has expired, and
        /// any other status shows the server's message.
        /// </summary>
        public async Task GetStatisticDataDay(string id, string day)
        {
            try
            {
                m_timeValueList.Clear();
                var result = await Api.ApiClient.GetInstance().GetStatisticsDay(id, day);
                if (result.Status == 0)
                {
                    if (result.Result != null && result.Result.Length > 0)
                    {
                        // Sum of all values; for example values 1.5 and 2.5 with unit kg give the
                        // total text 4kg.
                        double subValue = 0;
                        foreach (var s in result.Result)
                        {
                            s.Unit = m_statistics.Unit;
                            m_timeValueList.Add(s);
                            subValue += s.Value;
                        }
                        // UI updates are posted to the main thread because the code after the
                        // await may resume elsewhere.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_acount.Text = subValue.ToString() + m_statistics.Unit;
                            listview_day.IsVisible = true;
                            // Setting null first forces the list view to rebind, since the same
                            // List instance is reassigned and List does not raise change
                            // notifications.
                            listview_day.ItemsSource = null;
                            listview_day.ItemsSource = m_timeValueList;
                        });
                    }
                    else
                    {
                        // An empty or null result shows the no-data label and hides the list; the
                        // total stays as UpdateSelectModel left it.
                        lbl_nodata.IsVisible = true;
                        listview_day.IsVisible = false;
                    }
                }
                else if (result.Status == -2)
                {
                    // On an expired login the flag in the shared cache is cleared and navigation
                    // returns to the root page, presumably so the user logs in again.
                    await DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                    Common.CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                // Any exception, including a failed request or a null result object, is reported
                // as a network problem.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Same flow as GetStatisticDataDay, but fills m_dayValueList with per-day values of the
        /// given year and month and binds listview_month_span.
        /// </summary>
        public async Task GetStatisticDataMonth(string id, int year, int month)
        {
            try
            {
                m_dayValueList.Clear();
                var result = await Api.ApiClient.GetInstance().GetStatisticsMonth(id, year, month);
                if (result.Status == 0)
                {
                    if (result.Result != null && result.Result.Length > 0)
                    {
                        double subValue = 0;
                        foreach (var s in result.Result)
                        {
                            s.Unit = m_statistics.Unit;

                            m_dayValueList.Add(s);
                            subValue += s.Value;
                        }

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_acount.Text = subValue.ToString() + m_statistics.Unit;
                            listview_month_span.IsVisible = true;
                            listview_month_span.ItemsSource = null;
                            listview_month_span.ItemsSource = m_dayValueList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible = true;
                        listview_month_span.IsVisible = false;
                    }
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                    Common.CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 请求统计的日期段数值
        /// </summary>
        /// <param name="startDay">yyyy-MM-dd</param>
        /// <param name="endDay">yyyy-MM-dd</param>
        public async Task GetStatisticDataDateSpan(string id, string startDay, string endDay)
        {
            try
            {
                // Shares m_dayValueList and listview_month_span with the month query, so only one
                // of the two result sets is held at a time.
                m_dayValueList.Clear();
                var result = await Api.ApiClient.GetInstance().GetStatisticsDateSpan(id, startDay, endDay);
                if (result.Status == 0)
                {
                    if (result.Result != null && result.Result.Length > 0)
                    {
                        double subValue = 0;
                        foreach (var s in result.Result)
                        {
                            s.Unit = m_statistics.Unit;

                            m_dayValueList.Add(s);
                            subValue += s.Value;
                        }

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_acount.Text = subValue.ToString() + m_statistics.Unit;
                            listview_month_span.IsVisible = true;
                            listview_month_span.ItemsSource = null;
                            listview_month_span.ItemsSource = m_dayValueList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible = true;
                        listview_month_span.IsVisible = false;
                    }
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                    Common.CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void ShowConditionDataView(bool show)
        {
            ////1.隐藏键盘
            Xamarin.Forms.DependencyService.Get<Serve.IKeyboardHelper>().HideKeyboard();

            // The background, condition panel and group view are always shown and hidden together.
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;//控制组的开关
            }
        }

        private void one_entry_ld2_Focused(object sender, FocusEventArgs e)
        {
            // Rebuilt from m_modelDict ordered by key on each focus, so that list position 0, 1, 2
            // lines up with keys 0, 1, 2, which condition_listview_ItemTapped relies on.
            condition_listview.ItemsSource = m_modelDict.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value).Values.ToList();
            ShowConditionDataView(true);
        }

        private void listview_month_span_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DayValue value = e.Item as DayValue;
            if (value != null)
            {
                // Each day row opens a sub detail page for that day of the same item.
                Navigation.PushAsync(new StatisticSubDetailPage(m_statistics, value.Day));
            }
            // Clearing the selection lets the same row be tapped again.
            listview_month_span.SelectedItem = null;
        }



        private void condition_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ShowConditionDataView(false);
            // The tapped position becomes the mode code directly; the new mode takes effect on the
            // next save.
            m_selectIndex = e.ItemIndex;
            UpdateSelectModel(m_selectIndex, true);
        }
    }
}
