/*
 * Draws a Forms chart view as a line chart with up to three series (EC, pH and FW) and,
 * separately, with EC and pH set-point limit lines. On attach it puts the chart in a LinearLayout
 * and styles the axes and legend once. Two boolean element properties act as triggers: each time
 * one turns true, the chart is cleared, rebuilt and the flag is set back to false. X values are
 * seconds measured from the first EC timestamp. The renderer also formats the axis labels itself,
 * turning an x value back into a time string from the first stored timestamp and showing y with
 * two decimals.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using MikePhil.Charting.Highlight;
using MikePhil.Charting.Interfaces.Datasets;
using MikePhil.Charting.Util;
using MikePhil.Charting.Renderer;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AgriIot.Views;
using AgriIot.Droid.Renderer;


using AgriIot.Api.Models;
using Java.Text;

using static Android.Icu.Text.CaseMap;
using Color = Android.Graphics.Color;
using Entry = MikePhil.Charting.Data.Entry;

[assembly: ExportRenderer(typeof(AgriIot.Views.CustomPeiFeiChartView), typeof(AgriIot.Droid.Renderer.ChartPeiFeiLineRenderer))]
namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// It implements IAxisValueFormatter so that it can be set as the ValueFormatter of its own
    /// axes.
    /// </summary>
    public class ChartPeiFeiLineRenderer : ViewRenderer<CustomPeiFeiChartView, Android.Widget.RelativeLayout>, IAxisValueFormatter
    {
        CustomPeiFeiChartView m_view = null;
      
        private LinearLayout layout;
        private LineChart m_lineChart = null;        // 图表所依附的容器
        private XAxis m_xAxis = null;                  // x轴
        private YAxis m_leftYAxis = null;                // 左边y轴
        private YAxis m_rightYaxis = null;                // 右边Y轴
        private Legend m_legend = null;                 // 图例
        // x轴最大最小值和y轴最大最小值
        private float m_maxX = 0.0f;
        private float m_minX = 0.0f;
        private float m_maxY = 0.0f;
        private float m_minY = 0.0f;

        /// <summary>
        /// Holds the time strings of the first (EC) series. Index 0 is the base time that x labels
        /// are built from.
        /// </summary>
        string[] m_xList;

        private readonly int m_xLabelCount = 5;
        private readonly int m_yLabelCount = 5;
        private readonly Color ChartLine_color_ec = Color.Blue;
        private readonly Color ChartLine_color_ph = Color.Green;
        private readonly Color ChartLine_color_fw = Color.Orange;
        private readonly Color ChartLine_color_limit = Color.Red;
        /// <summary>
        /// Millisecond differences are divided by this value, so x is in seconds. For example, two
        /// samples five minutes apart give x values 300 apart.
        /// </summary>
        private readonly int m_timeDegree = 1000;         // 在显示时间坐标的时候需要将时间转化为较小的数值，否则很难区分出两个时间值的差距
        public ChartPeiFeiLineRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomPeiFeiChartView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }
            m_view = e.NewElement;

            ViewGroup.LayoutParams lineLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            m_lineChart = new LineChart(Context)
            {
                LayoutParameters = lineLayoutParams
            };
            layout = new LinearLayout(Context);
            layout.AddView(m_lineChart);
            // The chart is added as a child view instead of through SetNativeControl, so OnLayout
            // must measure and place the layout itself.
            this.AddView(layout);
        
            InitChartLine(m_lineChart);
            
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Each handler runs only when its flag is true. Setting the flag back to false raises
            // this event again, but that second call does nothing.
            if (e.PropertyName == CustomPeiFeiChartView.IsLimitLineUpdateDatasProperty.PropertyName)
            {
                if (m_view.IsLimitLineUpdate == true)
                {
                    LimiteLineRefreshChart();
                    m_view.IsLimitLineUpdate = false;
                }
            }
            else if (e.PropertyName == CustomPeiFeiChartView.IsMoreLineUpdateDatasProperty.PropertyName)
            {
                if (m_view.IsMoreLineUpdate == true)
                {
                    MoreLineRefreshChart();
                    m_view.IsMoreLineUpdate = false;
                }
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Measures the wrapper layout to the renderer's exact width and height, then places it
            // at the renderer's top-left corner.
            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);


            layout.Measure(msw, msh);

            layout.Layout(0, 0, r - l, b - t);
        }

        public void SetEmptyLineData()
        {
            // Resets the chart before new data is drawn: the data is emptied, the x maximum is
            // cleared, the zoom minimum goes back to 1 and the viewport matrix becomes identity,
            // so no zoom or pan carries over.
            m_lineChart.Data = new LineData();
            LineData lineData = m_lineChart.LineData;
            if (lineData != null)
            {
                m_xAxis.ResetAxisMaximum();
                m_lineChart.Clear();
                m_lineChart.SetVisibleXRangeMaximum(0.0f);
            }
            m_lineChart.SetScaleMinima(1.0f, 1f);
            m_lineChart.ViewPortHandler.Refresh(new Matrix(), m_lineChart, false);
            m_lineChart.Invalidate();
        }

        /// <summary>
        /// 初始化线形图基本信息
        /// </summary>
        /// <param name="lineChart"></param>
        public void InitChartLine(LineChart lineChart)
        {
            lineChart.SetDrawGridBackground(false);
            lineChart.SetDrawBorders(false);
            lineChart.DragXEnabled = true;
            lineChart.SetNoDataText("没有数据!");
            lineChart.SetNoDataTextColor(Color.Gray);
            // keine Skalierung auf einer Achse
            lineChart.SetScaleEnabled(true);
            lineChart.ScaleXEnabled = true;
            // Only horizontal zoom is allowed; the y range stays as SetYAxis sets it.
            lineChart.ScaleYEnabled = false;
            lineChart.DoubleTapToZoomEnabled = true;
            lineChart.DragDecelerationEnabled = false;
            
            
            Description d = new Description
            {
                Enabled = false
            };
            lineChart.Description = d;

            // The extra padding (left 5, top 15, right 30, bottom 15) leaves room for the axis
            // labels and the limit-line captions.
            lineChart.SetExtraOffsets(5, 15, 30, 15);   // 设置偏移，让坐标显示完整
            
             // x轴
            m_xAxis = lineChart.XAxis;
            m_xAxis.Position = MikePhil.Charting.Components.XAxis.XAxisPosition.Bottom;                 // X轴位置
            m_xAxis.TextColor =Color.Black;                     // X轴文字颜色
            m_xAxis.TextSize = 10;
            m_xAxis.SetDrawGridLines(false);                    // 是否绘制轴线
            m_xAxis.SetDrawAxisLine(true);                     // 绘制边缘轴线
            m_xAxis.SetAvoidFirstLastClipping(false);
            m_xAxis.AxisLineColor = Color.Black;              // 轴线为黑色
             m_xAxis.AxisLineWidth = 1;
            // 左边y轴
            m_leftYAxis = lineChart.AxisLeft;
            m_rightYaxis = lineChart.AxisRight;
            m_rightYaxis.Enabled = false;

            // The custom x-axis renderer maps values through the left axis's transformer.
            lineChart.SetXAxisRenderer(new CustomXAxisRenderer(lineChart.ViewPortHandler, m_xAxis, lineChart.GetTransformer(YAxis.AxisDependency.Left)));
            if (m_leftYAxis != null)
            {
                m_leftYAxis.SetDrawGridLines(true);
                m_leftYAxis.EnableGridDashedLine(10f, 10f, 0f);
                m_leftYAxis.SetDrawAxisLine(true);
                m_leftYAxis.AxisLineColor = Color.Black;              // 轴线为黑色
                m_leftYAxis.AxisLineWidth = 1;
            }

            // 图例的处理
            m_legend = lineChart.Legend;
            m_legend.Form = MikePhil.Charting.Components.Legend.LegendForm.Square;                // 图例为方形
            m_legend.TextColor = Color.Black;               // 图例文本为黑色
            m_legend.TextSize = 20;
            m_legend.VerticalAlignment = MikePhil.Charting.Components.Legend.LegendVerticalAlignment.Top;    // 表示位于X轴轴线的上方
            m_legend.HorizontalAlignment = MikePhil.Charting.Components.Legend.LegendHorizontalAlignment.Left;  // 表示在图表的左边位置, 靠近y轴
            m_legend.Orientation = MikePhil.Charting.Components.Legend.LegendOrientation.Horizontal;            // 水平方向
            m_legend.SetDrawInside(false);                  // 图例是否显示在图表内部区域
            // ResetCustom drops any custom legend entries, so the legend is built from the data
            // sets again.
            m_legend.ResetCustom();                         // 重置为默认图例类型
        }
        
        /// <summary>
        /// 设置曲线的样式
        /// </summary>
        /// <param name="lineDataSet"></param>
        private void InitSingleLineDataSet(LineDataSet lineDataSet, int color, LineDataSet.Mode mode)
        {
            lineDataSet.HighLightColor = Color.OrangeRed;             // 设定点击某个点时, 横竖两条线的颜色
            lineDataSet.SetDrawHighlightIndicators(true);
            lineDataSet.SetDrawValues(true);
            lineDataSet.ValueTextColor = Color.Black;
            lineDataSet.ValueTextSize =10f;
            lineDataSet.Color = color;                // 曲线本身的颜色
            lineDataSet.SetCircleColor(color);        // 设定曲线点的颜色
            lineDataSet.LineWidth = 1.5f;             // 曲线的宽度
            lineDataSet.CircleRadius = 2;             // 曲线点半径
            lineDataSet.SetDrawCircles(true);         // 设定曲线点为图形
            lineDataSet.SetDrawCircleHole(false);     // 曲线点是否为空心
            // A null mode falls back to cubic Bezier curves.
            if (mode == null)
            {
                lineDataSet.SetMode(LineDataSet.Mode.CubicBezier); // 显示曲线的类型CUBIC_BEZIER
            }
            else
            {
                lineDataSet.SetMode(mode);
            }
        }

        /// <summary>
        /// 坐标轴标签的显示内容
        /// </summary>
        public string GetFormattedValue(float value, AxisBase axis)
        {
            // X labels need m_xList to hold at least one entry. SetXAxis only sets this formatter
            // on the x axis when it does. The axis value and the first timestamp are passed to
            // Utils.AddDateMinut with Utils.dateFormat.
            if (axis == m_xAxis)
            {
                return Utils.AddDateMinut(m_xList[0], Utils.dateFormat, value);
            }
            if (axis == m_leftYAxis)
            {
                return Utils.FormatTwoDecimal(Convert.ToString(value));
            }
            // Any other axis, such as the disabled right axis, gets an empty label.
            return "";
        }

        /// <summary>
        /// 设定x轴的显示内容和避免的轴线数量
        /// </summary>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <param name="labelCount"></param>
        /// <param name="nLineCount"></param>
        public void SetXAxis(float max, float min, int labelCount, int nLineCount)
        {
            // The label count is not forced, so the chart library may show fewer labels. With no
            // time strings the formatter is not set and the labels stay numeric.
            m_xAxis.AxisMaximum = max;
            m_xAxis.AxisMinimum = min;
            m_xAxis.SetLabelCount(labelCount, false);
            if (m_xList == null || m_xList.Length == 0)
            {
                return;
            }
            m_xAxis.ValueFormatter = this;
            int count = m_xList.Length / nLineCount;
            if (m_lineChart != null)
            {
                m_lineChart.Invalidate();
            }
        }

        /// <summary>
        /// 设定y轴的显示内容
        /// </summary>
        public void SetYAxis(float max, float min, int labelCount)
        {
            // An inverted range is ignored, and the previous y bounds stay in place.
            if (max < min)
            {
                return;
            }
            m_leftYAxis.AxisMaximum = max;
            m_leftYAxis.AxisMinimum = min;
            // Forcing the label count puts exactly labelCount labels, evenly spaced, between min
            // and max.
            m_leftYAxis.SetLabelCount(labelCount, true);
            m_leftYAxis.ValueFormatter = this;
            if (m_lineChart != null)
            {
                m_lineChart.Invalidate();
            }
        }
        public void LimiteLineRefreshChart()
        {
            // Only the limit lines are drawn here. The data is emptied, so any series shown before
            // goes away.
            m_lineChart.Clear();
            SetEmptyLineData();
            ChartLimiteLine();
        }
        public void ChartLimiteLine()
        {
            DRANOROFertilizerPlot item = m_view.DetailLimitData;
            // Old limit lines are always removed first. With no limit data the axis ends up with
            // none.
            m_leftYAxis.RemoveAllLimitLines();
            if (item == null)
            { return; }
            // Both set points sit on the left y axis, so they share one scale. For example, an
            // EcSet of 1.5 gives the caption "EC设定值=1.50mS/cm".
            LimitLine line = new LimitLine(Convert.ToSingle(item.EcSet), "EC设定值=" + String.Format("{0:F2}", item.EcSet)+ "mS/cm");
            line.LineWidth = 2f;
            line.EnableDashedLine(5, 3, 0);
            line.LineColor = Color.Red;
            line.TextColor = Color.Red;
            line.LabelPosition= LimitLine.LimitLabelPosition.RightTop;
            line.TextSize = 10f;
            m_leftYAxis.AddLimitLine(line);
            LimitLine line1 = new LimitLine(Convert.ToSingle(item.PhSet), "PH设定值=" + String.Format("{0:F2}", item.PhSet));
            line1.LineWidth = 2f;
            line1.EnableDashedLine(5, 3, 0);
            line1.LineColor = Color.Red;
            line1.TextColor = Color.Red;
            line1.LabelPosition = LimitLine.LimitLabelPosition.RightTop;
            line1.TextSize = 10f;
            m_leftYAxis.AddLimitLine(line1);
            // The limit lines are drawn behind the series instead of over them.
            m_leftYAxis.SetDrawLimitLinesBehindData(true);

            m_lineChart.Invalidate();

        }
         public void MoreLineRefreshChart()
        {
            m_lineChart.Clear();
            SetEmptyLineData();
            ChartMoreLines(m_view.MoreLineDatas);
        }
        /// <summary>
        /// 图表数据处理
        /// </summary>
        /// <param name="moreDatas">（0-EC,1-pH,2-FW）三个数据列表</param>
        public void ChartMoreLines( List<DataValue>[] moreDatas)
        {
            // An empty array leaves the chart empty, as SetEmptyLineData left it. Index 0 must not
            // be null, because its time values define the x positions of every series.
            if (moreDatas.Length == 0)
            {
                return;
            }
            var referenceTimestamp = 0L;

            var dataEc = moreDatas[0];
            if (m_xList == null)
            {
                m_xList = new string[dataEc.Count];
            }
            else
            {
                // Array.Resize keeps the old leading entries, but the loop below overwrites all of
                // them.
                System.Array.Resize(ref m_xList, dataEc.Count);
            }
            // list<string> to Lis<Entry>
            // （1）转化x轴坐标
            m_minX = 0;
            m_maxX = 0.0f;
            try
            {
                if (dataEc.Count > 0)
                {

                    // If the first EC time is 08:00:00 and the last is 08:10:00, the difference is
                    // 600000 ms, so m_maxX is 600. A parse error here is only printed, and m_maxX
                    // stays 0.
                    referenceTimestamp = Utils.dateFormat.Parse(dataEc[0].Time).Time;     // 基础时间点
                    m_maxX = (float)(Utils.dateFormat.Parse(dataEc[dataEc.Count - 1].Time).Time - referenceTimestamp) / m_timeDegree;  // 每个坐标之间的差距
                }
            }
            catch (ParseException ex)
            {
                ex.PrintStackTrace();
            }
            // （2）list<string> to list<Entry>
            // 注意要添加空数据点，否则会出现x坐标和数据点对不上的的问题
            float[] xValues = new float[m_xList.Length];
            int index = 0;
            foreach (DataValue dv in dataEc)
            {
                m_xList[index] = dv.Time;
                xValues[index++] = (float)(Utils.dateFormat.Parse(dv.Time).Time - referenceTimestamp) / m_timeDegree;
            }
            // （3）转化y轴坐标
            if (dataEc.Count > 0)
            {
                // With an empty EC list, the y bounds start from whatever m_maxY held after the
                // previous call.
                m_maxY = dataEc[0].Value;
            }
            m_minY = m_maxY;

            List<List<Entry>> moreEntities = new List<List<Entry>>();
            foreach (List<DataValue> datas in moreDatas)
            {
                if (datas==null||datas.Count == 0)
                {
                    // An empty or null series still adds a placeholder list, so positions keep
                    // matching the names and colors.
                    moreEntities.Add(new List<Entry>());
                    continue;
                }
                List<Entry> entities = new List<Entry>();
                index = 0;
                foreach (DataValue dv in datas)
                {
                    if (dv.Value < m_minY)
                    {
                        m_minY = dv.Value;
                    }
                    if (dv.Value > m_maxY)
                    {
                        m_maxY = dv.Value;
                    }

                    entities.Add(new Entry(xValues[index++], dv.Value));
                }
                moreEntities.Add(entities);
            }

            // 防止 m_maxY等于 m_minY的情况, 设定m_minY为0.0f
            if (m_maxY == m_minY)
            {
                m_minY = 0.0f;
            }

            // The top is raised to at least MaxSet from the element.
            m_maxY = m_maxY > m_view.MaxSet ? m_maxY : m_view.MaxSet;
            // The padding is 10% of the range divided by the label count (5), which is 2%. For
            // example, 0..10 gives a padding of 0.2 and a top of 10.2. A positive minimum is set
            // down to 0. A range of -5..5 becomes -5.2..5.2.
            float v = (float)(0.1* ( m_maxY- m_minY) / m_yLabelCount);
            m_maxY += v;
            if (m_minY > 0.0f)
            {
                m_minY = 0;
            }
            else
            {
                m_minY -= v;
            }
            // The label count is capped by the number of points; for example, 3 points give 3
            // labels and 12 points give 5.
            if (m_xLabelCount > m_xList.Length)
            {
                SetXAxis(m_maxX, m_minX, m_xList.Length, moreDatas.Length);
            }
            else
            {
                SetXAxis(m_maxX, m_minX, m_xLabelCount, moreDatas.Length);
            }
            SetYAxis(m_maxY, m_minY, m_yLabelCount);

            // When everything is zero, both axes are set to -1..1 so the chart still has a usable
            // height.
            if (m_minY == 0.0f && m_maxY == 0.0f)
            {
                if (m_leftYAxis != null)
                {
                    m_leftYAxis.AxisMinimum = -1f;
                    m_leftYAxis.AxisMaximum = 1f;
                }
                if (m_rightYaxis != null)
                {
                    m_rightYaxis.AxisMaximum = 1;
                    m_rightYaxis.AxisMinimum = -1;
                }
            }

            // 配置定制的chartMarker 内容
            ChartPeiFeiLineMarker chartMarker = new ChartPeiFeiLineMarker(Context, Resource.Layout.MarkerView);
            // The marker gets the first EC timestamp, the x offsets and the chart, so a touched
            // point can be linked back to its time.
            if (dataEc.Count > 0)
            {
                chartMarker.StartDateStr = dataEc[0].Time;
                chartMarker.XAxisValues.AddRange(xValues);
            }
            
            chartMarker.ChartView = m_lineChart; // 通过这个可以获得对应的xvalue的值
            m_lineChart.Marker = chartMarker;

             // The title list must have as many entries as there are series, or InitMoreLineData
             // creates no data sets at all. The three colors go in EC, pH, FW order.
             m_lineChart.Data = InitMoreLineData(m_view.ChartTitle, new List<int> { (int)this.ChartLine_color_ec,
                (int)this.ChartLine_color_ph, (int)this.ChartLine_color_fw }, moreEntities);
            // 谨慎设置. 与marker有关系. 如果设定了m_lineChart.SetVisibleXRangeMinimum, 这个时候才会正确的将marker的值带入
            // 对应的x
            m_lineChart.SetVisibleXRangeMinimum(0);
            m_lineChart.SetVisibleXRangeMaximum(m_maxX);
            if (m_lineChart != null)
            {
                m_lineChart.Invalidate();
            }
        }

        private LineData  InitMoreLineData(List<string> names, List<int>colors, List<List<Entry>> moreEntities)
        {
            List<ILineDataSet> dataSets = new List<ILineDataSet>();
            if (names.Count == moreEntities.Count)
            {
                for (int i = 0; i < moreEntities.Count; i++)
                {
                    var entities = moreEntities[i];
                    // Empty series are skipped, so they get no legend entry.
                    if (entities.Count == 0) continue;
                    LineDataSet dataSet = new LineDataSet(moreEntities[i], names[i]);
                    InitSingleLineDataSet(dataSet, colors[i] , LineDataSet.Mode.CubicBezier);
                    dataSets.Add(dataSet);
                }
            }
            LineData res = new LineData(dataSets);
            // This turns off value text for every data set, overriding the per-set
            // SetDrawValues(true).
            res.SetDrawValues(false);
            return res;
           
        }


    }
 
}
