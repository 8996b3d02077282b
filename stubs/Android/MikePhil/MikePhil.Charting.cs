// Stands in for MPAndroidChart (MikePhil.Charting.*): the line chart, its axes, legend, limit lines, data sets and
// marker view, keeping what the app gives them so that the phone can print the chart's series. Nothing is drawn.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Interfaces.Datasets;
using MikePhil.Charting.Renderer;
using MikePhil.Charting.Util;

namespace MikePhil.Charting.Charts
{
    public class LineChart : Android.Views.ViewGroup
    {
        public LineChart(Context context) : base(context)
        {
        }

        public XAxis XAxis { get; } = new XAxis();

        public YAxis AxisLeft { get; } = new YAxis();

        public YAxis AxisRight { get; } = new YAxis();

        public Legend Legend { get; } = new Legend();

        public Description Description { get; set; } = new Description();

        public ViewPortHandler ViewPortHandler { get; } = new ViewPortHandler();

        public LineData Data { get; set; }

        public LineData LineData => Data;

        public IMarker Marker { get; set; }

        public string NoDataText { get; private set; } = "No chart data available.";

        public bool DragXEnabled { get; set; } = true;

        public bool ScaleXEnabled { get; set; } = true;

        public bool ScaleYEnabled { get; set; } = true;

        public bool DoubleTapToZoomEnabled { get; set; } = true;

        public bool DragDecelerationEnabled { get; set; } = true;

        public float VisibleXRangeMinimum { get; private set; }

        public float VisibleXRangeMaximum { get; private set; }

        /// <summary>
        /// This and the other empty setters drop the setting because nothing is drawn;
        /// MPAndroidChart stores each one for drawing.
        /// </summary>
        public void SetDrawGridBackground(bool enabled)
        {
        }

        public void SetDrawBorders(bool enabled)
        {
        }

        public void SetNoDataText(string text)
        {
            NoDataText = text;
        }

        public void SetNoDataTextColor(int color)
        {
        }

        public void SetScaleEnabled(bool enabled)
        {
            ScaleXEnabled = ScaleYEnabled = enabled;
        }

        public void SetExtraOffsets(float left, float top, float right, float bottom)
        {
        }

        public void SetXAxisRenderer(XAxisRenderer renderer)
        {
        }

        /// <summary>
        /// Returns a new, empty Transformer on each call; MPAndroidChart returns the chart's own
        /// transformer for that axis.
        /// </summary>
        public Transformer GetTransformer(YAxis.AxisDependency which) => new Transformer();

        /// <summary>
        /// Only stores the value; MPAndroidChart turns it into a zoom limit on the viewport.
        /// </summary>
        public void SetVisibleXRangeMinimum(float minXRange)
        {
            VisibleXRangeMinimum = minXRange;
        }

        public void SetVisibleXRangeMaximum(float maxXRange)
        {
            VisibleXRangeMaximum = maxXRange;
        }

        public void SetScaleMinima(float scaleX, float scaleY)
        {
        }

        public void Clear()
        {
            Data = null;
        }

        /// <summary>
        /// MPAndroidChart has no such method and draws instead; here the chart is reported as text.
        /// Limit lines come first. The no-data text appears only when there are neither sets nor
        /// limit lines. Each LineDataSet follows with its Y values as 0.##. A set of 20 points
        /// lists points 1 to 6, then "...", then points 15 to 20.
        /// </summary>
        public override IEnumerable<string> ScreenLines()
        {
            foreach (var l in AxisLeft.LimitLines) yield return "LimitLine \"" + l.Label + "\"";
            var sets = Data?.DataSets ?? new List<ILineDataSet>();
            if (sets.Count == 0 && AxisLeft.LimitLines.Count == 0) yield return "Chart \"" + NoDataText + "\"";
            foreach (var s in sets.OfType<LineDataSet>())
            {
                var values = s.Entries.Select(e => e.GetY().ToString("0.##", CultureInfo.InvariantCulture)).ToList();
                yield return "Series \"" + s.Label + "\" (" + values.Count + " points) " + string.Join(" ", values.Count > 12 ? values.Take(6).Concat(new[] { "..." }).Concat(values.Skip(values.Count - 6)) : values);
            }
        }
    }
}

namespace MikePhil.Charting.Components
{
    public class ComponentBase : Java.Lang.Object
    {
        public bool Enabled { get; set; } = true;

        public int TextColor { get; set; }

        public float TextSize { get; set; } = 10;
    }

    public class Description : ComponentBase
    {
    }

    public class AxisBase : ComponentBase
    {
        public List<LimitLine> LimitLines { get; } = new List<LimitLine>();

        public int AxisLineColor { get; set; }

        public float AxisLineWidth { get; set; } = 1;

        public float AxisMaximum { get; set; }

        public float AxisMinimum { get; set; }

        public int LabelCount { get; private set; } = 6;

        public MikePhil.Charting.Formatter.IAxisValueFormatter ValueFormatter { get; set; }

        public void SetDrawGridLines(bool enabled)
        {
        }

        public void SetDrawAxisLine(bool enabled)
        {
        }

        /// <summary>
        /// Stores the count as given; MPAndroidChart clamps it to between 2 and 25.
        /// </summary>
        public void SetLabelCount(int count, bool force)
        {
            LabelCount = count;
        }

        /// <summary>
        /// Sets the maximum to 0; MPAndroidChart instead drops the custom maximum, so it is worked
        /// out from the data again.
        /// </summary>
        public void ResetAxisMaximum()
        {
            AxisMaximum = 0;
        }

        public void EnableGridDashedLine(float lineLength, float spaceLength, float phase)
        {
        }

        public void AddLimitLine(LimitLine l)
        {
            LimitLines.Add(l);
        }

        public void RemoveAllLimitLines()
        {
            LimitLines.Clear();
        }

        public void SetDrawLimitLinesBehindData(bool enabled)
        {
        }
    }

    public class XAxis : AxisBase
    {
        public enum XAxisPosition
        {
            Top,
            Bottom,
        }

        public XAxisPosition Position { get; set; } = XAxisPosition.Top;

        public void SetAvoidFirstLastClipping(bool enabled)
        {
        }
    }

    public class YAxis : AxisBase
    {
        public enum AxisDependency
        {
            Left,
            Right,
        }
    }

    public class Legend : ComponentBase
    {
        public enum LegendForm
        {
            Square,
            Circle,
            Line,
        }

        public enum LegendVerticalAlignment
        {
            Top,
            Center,
            Bottom,
        }

        public enum LegendHorizontalAlignment
        {
            Left,
            Center,
            Right,
        }

        public enum LegendOrientation
        {
            Horizontal,
            Vertical,
        }

        public LegendForm Form { get; set; }

        public LegendVerticalAlignment VerticalAlignment { get; set; }

        public LegendHorizontalAlignment HorizontalAlignment { get; set; }

        public LegendOrientation Orientation { get; set; }

        public void SetDrawInside(bool value)
        {
        }

        public void ResetCustom()
        {
        }
    }

    public class LimitLine : ComponentBase
    {
        public enum LimitLabelPosition
        {
            LeftTop,
            LeftBottom,
            RightTop,
            RightBottom,
        }

        public LimitLine(float limit, string label)
        {
            Limit = limit;
            Label = label;
        }

        public float Limit { get; }

        public string Label { get; }

        public float LineWidth { get; set; } = 2;

        public int LineColor { get; set; }

        public LimitLabelPosition LabelPosition { get; set; } = LimitLabelPosition.RightTop;

        public void EnableDashedLine(float lineLength, float spaceLength, float phase)
        {
        }
    }

    public interface IMarker
    {
    }

    /// <summary>The view shown over a tapped point: built from the app's layout resource.</summary>
    public class MarkerView : Android.Widget.RelativeLayout, IMarker
    {
        public MarkerView(Context context, int layoutResource) : base(context)
        {
            Android.Views.LayoutInflater.From(context).Inflate(layoutResource, this);
        }

        public MikePhil.Charting.Charts.LineChart ChartView { get; set; }

        public virtual MPPointF Offset { get; set; } = new MPPointF(0, 0);

        public virtual void RefreshContent(Entry e, MikePhil.Charting.Highlight.Highlight highlight)
        {
        }
    }
}

namespace MikePhil.Charting.Data
{
    public class Entry : Java.Lang.Object
    {
        readonly float m_x, m_y;

        public Entry(float x, float y)
        {
            m_x = x;
            m_y = y;
        }

        public float GetX() => m_x;

        public float GetY() => m_y;
    }

    public class LineDataSet : Java.Lang.Object, ILineDataSet
    {
        /// <summary>How the line between points is drawn (a Java enum).</summary>
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode Linear = new Mode(), Stepped = new Mode(), CubicBezier = new Mode(), HorizontalBezier = new Mode();

            Mode()
            {
            }
        }

        public LineDataSet(IList<Entry> yVals, string label)
        {
            // Copies the list and throws on null; MPAndroidChart keeps the caller's list and takes
            // null as empty.
            Entries = yVals.ToList();
            Label = label;
        }

        public List<Entry> Entries { get; }

        public string Label { get; }

        public int HighLightColor { get; set; }

        public int ValueTextColor { get; set; }

        public float ValueTextSize { get; set; }

        public int Color { get; set; }

        /// <summary>
        /// The default here is 1; MPAndroidChart's default line width is 2.5.
        /// </summary>
        public float LineWidth { get; set; } = 1;

        public float CircleRadius { get; set; } = 8;

        public Mode LineMode { get; private set; } = Mode.Linear;

        public void SetDrawHighlightIndicators(bool enabled)
        {
        }

        public void SetDrawValues(bool enabled)
        {
        }

        public void SetCircleColor(int color)
        {
        }

        public void SetDrawCircles(bool enabled)
        {
        }

        public void SetDrawCircleHole(bool enabled)
        {
        }

        public void SetMode(Mode mode)
        {
            LineMode = mode;
        }
    }

    public class LineData : Java.Lang.Object
    {
        public LineData()
        {
            DataSets = new List<ILineDataSet>();
        }

        public LineData(IList<ILineDataSet> dataSets)
        {
            DataSets = dataSets.ToList();
        }

        public List<ILineDataSet> DataSets { get; }

        public void SetDrawValues(bool enabled)
        {
        }
    }
}

namespace MikePhil.Charting.Interfaces.Datasets
{
    public interface ILineDataSet
    {
    }
}

namespace MikePhil.Charting.Formatter
{
    public interface IAxisValueFormatter
    {
        string GetFormattedValue(float value, MikePhil.Charting.Components.AxisBase axis);
    }
}

namespace MikePhil.Charting.Highlight
{
    public class Highlight : Java.Lang.Object
    {
    }
}

namespace MikePhil.Charting.Util
{
    public class MPPointF : Java.Lang.Object
    {
        public MPPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }

    public class ViewPortHandler : Java.Lang.Object
    {
        /// <summary>
        /// Returns the matrix untouched; MPAndroidChart first limits its translation and scale to
        /// the content area and redraws the chart when asked.
        /// </summary>
        public Android.Graphics.Matrix Refresh(Android.Graphics.Matrix newMatrix, Android.Views.View chart, bool invalidate) => newMatrix;
    }

    public class Transformer : Java.Lang.Object
    {
    }
}

namespace MikePhil.Charting.Renderer
{
    public class XAxisRenderer : Java.Lang.Object
    {
        public XAxisRenderer(ViewPortHandler viewPortHandler, XAxis xAxis, Transformer trans)
        {
            ViewPortHandler = viewPortHandler;
            XAxis = xAxis;
            Transformer = trans;
        }

        protected ViewPortHandler ViewPortHandler { get; }

        protected XAxis XAxis { get; }

        protected Transformer Transformer { get; }
    }
}
