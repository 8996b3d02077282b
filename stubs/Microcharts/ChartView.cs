// Stand-in for Microcharts.Forms: ChartView, the Forms view that draws a chart (the phone prints the chart's entries).
using Xamarin.Forms;

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));
        public Chart Chart { get { return (Chart)GetValue(ChartProperty); } set { SetValue(ChartProperty, value); } }
    }
}
