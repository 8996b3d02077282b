/*
 * Wraps a line chart in a reusable content view with bindable title, description and entry-list
 * properties. Chart and MoreCharts both turn API data values into SensorDataEntry points. Each
 * stores the resulting list in ChartDatas, then gives the inner chart a new LineChart built from
 * that same list, so the property and the drawn chart match after every call. Passing null to
 * either method produces an empty list, which clears the chart.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Collections.Generic;
using Microcharts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AgriIot.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartView : ContentView
    {
        /// <summary>
        /// A one-way bindable string with a null default; ChartDescProperty follows the same
        /// pattern.
        /// </summary>
        public static readonly BindableProperty ChartTitleProperty = BindableProperty.Create(nameof(ChartTitle),
          typeof(string), typeof(ChartView), default(string), BindingMode.OneWay);

        public static readonly BindableProperty ChartDescProperty = BindableProperty.Create(nameof(ChartDesc),
          typeof(string), typeof(ChartView), default(string), BindingMode.OneWay);

        /// <summary>
        /// No change callback is registered, so setting ChartDatas only stores the list. The drawn
        /// chart changes only when Chart or MoreCharts assigns a new LineChart.
        /// </summary>
        public static readonly BindableProperty ChartDatasProperty = BindableProperty.Create(nameof(ChartDatas),
            typeof(List<SensorDataEntry>), typeof(ChartView));

        public ChartView()
        {
            InitializeComponent();
        }

        public string ChartTitle
        {
            get => (string)GetValue(ChartTitleProperty);
            set => SetValue(ChartTitleProperty, value);
        }

        public string ChartDesc
        {
            get => (string)GetValue(ChartDescProperty);
            set => SetValue(ChartDescProperty, value);
        }


        public List<SensorDataEntry> ChartDatas
        {
            get => (List<SensorDataEntry>)GetValue(ChartDatasProperty);
            set => SetValue(ChartDatasProperty, value);
        }

        /// <summary>
        /// 显示历史数据曲线(null 清空)
        /// </summary>
        public void Chart(Api.Models.DataValue[] values)
        {
            // Points keep the input order; each label is the time and each value label is the
            // number's text.
            List<SensorDataEntry> datas = new List<SensorDataEntry>();
            if (values != null)
            {
                foreach (var item in values)
                {
                    datas.Add(new SensorDataEntry(item.Value) { Label = item.Time, ValueLabel = item.Value.ToString() });
                }
            }
            ChartDatas = datas;
            chartView.Chart = new LineChart() { Entries = datas };
        }

        /// <summary>
        /// 显示多条曲线, titles 为每条曲线的名称(null 清空)
        /// </summary>
        public void MoreCharts(List<Api.Models.DataValue>[] moreData, List<string> titles)
        {
            // All series are flattened into one entry list in array order, so a single LineChart
            // draws them back to back. Each label is prefixed with its series title.
            List<SensorDataEntry> datas = new List<SensorDataEntry>();
            if (moreData != null)
            {
                for (int i = 0; i < moreData.Length; i++)
                {
                    // A missing title becomes empty. With three series and two titles, the third
                    // series gets labels that start with a space followed by the time.
                    string title = (titles != null && i < titles.Count) ? titles[i] : string.Empty;
                    foreach (var item in moreData[i])
                    {
                        datas.Add(new SensorDataEntry(item.Value) { Label = $"{title} {item.Time}", ValueLabel = item.Value.ToString() });
                    }
                }
            }
            ChartDatas = datas;
            chartView.Chart = new LineChart() { Entries = datas };
        }

        /// <summary>
        /// Uses the same id-to-colour table as the page helper. Ids 1 to 12 each map to a fixed
        /// colour, and any other id falls back to the id 1 colour.
        /// </summary>
        public System.Drawing.Color GetXamarinDrawingColor(int id)
        {
            switch (id)
            {
                case 1:
                    return System.Drawing.ColorTranslator.FromHtml("#00848B");
                case 2:
                    return System.Drawing.ColorTranslator.FromHtml("#7CFC00");
                case 3:
                    return System.Drawing.ColorTranslator.FromHtml("#FFA500");
                case 4:
                    return System.Drawing.ColorTranslator.FromHtml("#0000FF");
                case 5:
                    return System.Drawing.ColorTranslator.FromHtml("#A020F0");
                case 6:
                    return System.Drawing.ColorTranslator.FromHtml("#8B0000");
                case 7:
                    return System.Drawing.ColorTranslator.FromHtml("#D3D3D3");
                case 8:
                    return System.Drawing.ColorTranslator.FromHtml("#FF0000");
                case 9:
                    return System.Drawing.ColorTranslator.FromHtml("#00FFFF");
                case 10:
                    return System.Drawing.ColorTranslator.FromHtml("#F0FFFF");
                case 11:
                    return System.Drawing.ColorTranslator.FromHtml("#F5DEB3");
                case 12:
                    return System.Drawing.ColorTranslator.FromHtml("#FFD700");
                default:
                    return System.Drawing.ColorTranslator.FromHtml("#00848B");
            }
        }
    }
}
