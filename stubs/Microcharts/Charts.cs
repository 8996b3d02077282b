// Stand-in for Microcharts: ChartEntry, one point of a chart (its value and labels), which the app's chart entries extend; Chart and LineChart, the entries a chart draws.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
    }

    // bindable here, so that a view's XAML can hand the chart its entries
    public abstract class Chart : BindableObject
    {
        public static readonly BindableProperty EntriesProperty = BindableProperty.Create(nameof(Entries), typeof(IEnumerable<ChartEntry>), typeof(Chart));
        public IEnumerable<ChartEntry> Entries { get { return (IEnumerable<ChartEntry>)GetValue(EntriesProperty); } set { SetValue(EntriesProperty, value); } }
    }

    public class LineChart : Chart
    {
    }
}
