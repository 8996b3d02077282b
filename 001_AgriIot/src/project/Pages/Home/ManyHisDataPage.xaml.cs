/*
 * Loads and charts six-layer humidity and temperature history for one monitoring point over the
 * date range picked on the page. A date change runs the humidity request and also starts a
 * separate, unawaited temperature request. Each request fills a chart with six series and a row
 * list. The Show buttons pass that list to BottomDataPage. The m_isShow and m_dateTime fields
 * carry the chosen start date across that navigation, so OnAppearing can restore it instead of
 * resetting the range.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManyHisDataPage : ContentPage
    {
        /// <summary>
        /// Point id of the layer named in m_name; the layer offset taken from the name turns it
        /// into the layer-1 base address for every request.
        /// </summary>
        readonly long m_pointId;
        readonly string m_name;
        readonly string m_nuit;
        /// <summary>
        /// Humidity rows from the last request, handed to BottomDataPage as the same list instance;
        /// OnAppearing and each new humidity request clear it before refilling.
        /// </summary>
        readonly List<DoubleListChangeOneListModel> m_bottomList = new List<DoubleListChangeOneListModel>();
        /// <summary>
        /// Temperature rows, kept the same way by RequstTemperature.
        /// </summary>
        readonly List<DoubleListChangeOneListModel> m_bottomWenDuList = new List<DoubleListChangeOneListModel>();

        /// <summary>
        /// True until a Show button navigates away; OnAppearing then takes the restore branch
        /// instead of setting the end date to tomorrow.
        /// </summary>
        bool m_isShow;
        private bool m_disposed;
        readonly int m_devieTypeId;
        /// <summary>
        /// Start date saved by the Show buttons so the range survives the round trip to
        /// BottomDataPage.
        /// </summary>
        private DateTime m_dateTime;
        public ManyHisDataPage(long pointId, string name, string unit,int DeviceTypeId, bool isShwo)
        {
            InitializeComponent();
            m_pointId = pointId;
            m_name = name;
            m_nuit = unit;
            m_devieTypeId = DeviceTypeId;
            Title = m_name;
            m_isShow = isShwo;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lblTitle.Text = m_name;
            m_bottomList.Clear();
            m_bottomWenDuList.Clear();
            // On first display only the end date moves, to tomorrow; on return from a detail page
            // the saved start date is put back.
            if (m_isShow)
            {
                dpEndDate.Date = DateTime.Now.Date.AddDays(1);
            }
            else
            {
                dpStartDate.Date = DateTime.Now.AddDays(2);
                dpStartDate.Date = m_dateTime;
            }
        }

        /// <summary>
        /// The flag, checked under the lock, makes repeated back taps pop the page once only.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    _ = Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {
            indicator.IsRunning = true;
            indicator.IsVisible = true;

            // A start date later than the end date requests nothing and leaves the previous charts
            // in place.
            if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
            {
                return;
            }
            try
            {

                // Only device type 33 is handled; for any other type the charts and lists keep
                // whatever they showed before.
                if (m_devieTypeId == 33)
                {


                    long pointAddress = 0;
                    // A name shorter than two characters makes Substring throw; the outer catch
                    // turns that into the network alert.
                    string devName = m_name.Substring(0, 2);
                    // Each layer prefix subtracts twice its layer index below one, e.g. "3层" with
                    // point id 25 gives base 21; an unmatched prefix leaves the base at 0.
                    switch (devName)
                    {
                        case "1层":
                            pointAddress = m_pointId;
                            break;
                        case "2层":
                            pointAddress = m_pointId - 2;
                            break;
                        case "3层":
                            pointAddress = m_pointId - 4;
                            break;
                        case "4层":
                            pointAddress = m_pointId - 6;
                            break;
                        case "5层":
                            pointAddress = m_pointId - 8;
                            break;
                        case "6层":
                            pointAddress = m_pointId - 10;
                            break;
                        default:
                            break;
                    }

                    // Humidity ids are the even steps from the base and temperature ids the odd
                    // ones, e.g. base 21 gives 21,23,25,27,29,31 and 22,24,26,28,30,32.
                    long[] t_ids = new long[] { pointAddress, (pointAddress + 2), (pointAddress + 4), (pointAddress + 4) + 2, (pointAddress + 6) + 2, (pointAddress + 8) + 2 };
                    long[] temp_ids = { pointAddress + 1, pointAddress + 2 + 1, (pointAddress + 4) + 1, (pointAddress + 6) + 1, (pointAddress + 8) + 1, (pointAddress + 10) + 1 };

                    try
                    {
                        // One day is added to the end date so readings on the chosen end day fall
                        // inside the range.
                        var res0 = await ApiClient.GetInstance().GetPointData6Async(dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.AddDays(1).ToString("yyyy-MM-dd"), t_ids);
                        m_bottomList.Clear();
                        // Not awaited, so the temperature request runs alongside this one and
                        // reports its own failures.
                        RequstTemperature(dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.AddDays(1).ToString("yyyy-MM-dd"), temp_ids);
                        // Data is used only when the status is 0 and at least one row came back;
                        // otherwise both the chart and the list are cleared.
                        if (res0.Status == 0 && res0.Result != null && res0.Result.Length > 0)
                        {
                            List<DataValue>[] dataValues = new List<DataValue>[6];
                            for (int i = 0; i < 6; i++)
                            {
                                dataValues[i] = new List<DataValue>();
                            }
                            // Each returned row splits into six series, one per layer, all sharing
                            // the row's time; the untouched row also goes into the list for the
                            // detail page.
                            foreach (var rr in res0.Result)
                            {
                                dataValues[0].Add(new DataValue { Value = rr.Value1, Time = rr.Time });
                                dataValues[1].Add(new DataValue { Value = rr.Value2, Time = rr.Time });
                                dataValues[2].Add(new DataValue { Value = rr.Value3, Time = rr.Time });
                                dataValues[3].Add(new DataValue { Value = rr.Value4, Time = rr.Time });
                                dataValues[4].Add(new DataValue { Value = rr.Value5, Time = rr.Time });
                                dataValues[5].Add(new DataValue { Value = rr.Value6, Time = rr.Time });
                                m_bottomList.Add(new DoubleListChangeOneListModel { Value1 = rr.Value1, Value2 = rr.Value2, Value3 = rr.Value3, Value4 = rr.Value4, Value5 = rr.Value5, Value6 = rr.Value6, Time = rr.Time });
                            }
                            chartView.MoreCharts(dataValues, new List<string> { "1层湿度", "2层湿度", "3层湿度", "4层湿度", "5层湿度", "6层湿度" });
                        }
                        else
                        {
                            chartView.MoreCharts(null, null);
                            lvwData.ItemsSource = null;
                        }
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }


                }
            }
            catch (Exception er)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            indicator.IsRunning = false;
            indicator.IsVisible = false;
            slIndicator.IsVisible = false;
        }

        /// <summary>
        /// Mirrors the humidity path for the odd temperature ids, filling m_bottomWenDuList,
        /// temp_chartView and lvwDataTwo. As async void, the caller cannot observe its completion
        /// or errors, so it catches and alerts itself.
        /// </summary>
        private async void RequstTemperature(string start, string end, long[] ids)
        {
            try
            {
            var res0 = await ApiClient.GetInstance().GetPointData6Async(start, end, ids);
            m_bottomWenDuList.Clear();
            if (res0.Status == 0 && res0.Result != null && res0.Result.Length > 0)
            {
                List<DataValue>[] dataValues = new List<DataValue>[6];
                for (int i = 0; i < 6; i++)
                {
                    dataValues[i] = new List<DataValue>();
                }
                foreach (var rr in res0.Result)
                {
                    dataValues[0].Add(new DataValue { Value = rr.Value1, Time = rr.Time });
                    dataValues[1].Add(new DataValue { Value = rr.Value2, Time = rr.Time });
                    dataValues[2].Add(new DataValue { Value = rr.Value3, Time = rr.Time });
                    dataValues[3].Add(new DataValue { Value = rr.Value4, Time = rr.Time });
                    dataValues[4].Add(new DataValue { Value = rr.Value5, Time = rr.Time });
                    dataValues[5].Add(new DataValue { Value = rr.Value6, Time = rr.Time });
                    m_bottomWenDuList.Add(new DoubleListChangeOneListModel { Value1 = rr.Value1, Value2 = rr.Value2, Value3 = rr.Value3, Value4 = rr.Value4, Value5 = rr.Value5, Value6 = rr.Value6, Time = rr.Time });
                }
                temp_chartView.MoreCharts(dataValues, new List<string> { "1层温度", "2层温度", "3层温度", "4层温度", "5层温度", "6层温度" });
            }
            else
            {
                temp_chartView.MoreCharts(null, null);
                lvwDataTwo.ItemsSource = null;
            }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Saves the start date and clears m_isShow before pushing the detail page, so that
        /// OnAppearing restores the range when the user comes back. The true flag marks the
        /// humidity list.
        /// </summary>
        private void BtnShowShi_Click(object sender, EventArgs e)
        {
            m_isShow = false;
            m_dateTime = dpStartDate.Date;
            Navigation.PushAsync(new BottomDataPage(m_bottomList, m_name, true));
        }

        /// <summary>
        /// Same as the humidity button, but passes the temperature rows with the false flag.
        /// </summary>
        private void BtnShowWen_Click(object sender, EventArgs e)
        {
            m_isShow = false;
            m_dateTime = dpStartDate.Date;
            Navigation.PushAsync(new BottomDataPage(m_bottomWenDuList, m_name, false));
        }

        /// <summary>
        /// Hides the humidity table and its hide button and shows the button that reveals it again.
        /// </summary>
        private void BtnHideShi_Click(object sender, EventArgs e)
        {
            DataTitle.IsVisible = false;
            lvwData.IsVisible = false;
            HideHumidity.IsVisible = false;
            ShowHumidity.IsVisible = true;
        }

        /// <summary>
        /// Same visibility swap for the temperature table.
        /// </summary>
        private void BtnHideWen_Click(object sender, EventArgs e)
        {
            ShowTemperature.IsVisible = true;
            HideTemperature.IsVisible = false;
            DataTitleTwo.IsVisible = false;
            lvwDataTwo.IsVisible = false;
        }
    }
}
