/*
 * Holds the data for two chart kinds, a limit line chart and a multi-line chart, and signals each
 * through its own bindable bool flag. LimitCharts and MoreCharts store their arguments and then
 * set the flag. The observer then reads DetailLimitData, or MoreLineDatas, ChartTitle and MaxSet,
 * back from the view.
 */
using System.Collections.Generic;
using AgriIot.Api.Models;
using Xamarin.Forms;

namespace AgriIot.Views
{
    /// <summary>
    ///     绘制理化组分查询折线图
    /// </summary>
    public sealed class CustomPeiFeiChartView : View
    {
        //理化组分限量折线图
        public static readonly BindableProperty IsLimitLineUpdateDatasProperty =
            BindableProperty.Create("LimitLineUpdateDatas", typeof(bool), typeof(CustomPeiFeiChartView), null);

        //理化组分行情折线图
        public static readonly BindableProperty IsMoreLineUpdateDatasProperty =
            BindableProperty.Create("MoreLineUpdateDatas", typeof(bool), typeof(CustomPeiFeiChartView), null);

        private List<string> m_titles = new List<string>();

        private float m_maxset;
        private DRANOROFertilizerPlot m_detailLimitData = new DRANOROFertilizerPlot();
        private List<DataValue>[] m_moreLineData;

        public DRANOROFertilizerPlot DetailLimitData => m_detailLimitData;

        public List<DataValue>[] MoreLineDatas => m_moreLineData;

        public bool IsLimitLineUpdate
        {
            get => (bool)GetValue(IsLimitLineUpdateDatasProperty);
            set => SetValue(IsLimitLineUpdateDatasProperty, value);
        }

        public bool IsMoreLineUpdate
        {
            get => (bool)GetValue(IsMoreLineUpdateDatasProperty);
            set => SetValue(IsMoreLineUpdateDatasProperty, value);
        }

        public List<string> ChartTitle
        {
            get => m_titles;
            set => m_titles = value;
        }

        /// <summary>
        ///     绘制理化组分限量折线图
        /// </summary>
        /// <param name="detail">限量数据对象</param>
        public void LimitCharts(DRANOROFertilizerPlot detail)
        {
            if (detail == null)
            {
                // A null detail leaves the previous limit data in place and raises nothing.
                return;
            }

            m_detailLimitData = detail;
            // Setting true while the flag is already true raises no change, so a repeat only
            // signals after a reset to false.
            IsLimitLineUpdate = true;
        }

        public float MaxSet => m_maxset;

        /// <summary>
        ///     绘制理化组分行情折线图
        /// </summary>
        public void MoreCharts(List<DataValue>[] moreData, List<string> titles, float maxSet)
        {
            // MaxSet is stored before the null check, so it changes even when moreData is null and
            // nothing else is updated or signalled.
            m_maxset = maxSet;
            if (moreData == null)
            {
                return;
            }

            m_moreLineData = moreData;
            // titles is stored as given, replacing the list reference that ChartTitle returns.
            m_titles = titles;
            IsMoreLineUpdate = true;
        }
    }
}
