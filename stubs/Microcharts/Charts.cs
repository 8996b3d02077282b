// Stand-in for Microcharts: ChartEntry, one point of a chart (its value and labels), which the app's chart entries extend; Chart and LineChart, the entries a chart draws.
using System.Collections.Generic;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }
    }

    public class LineChart : Chart
    {
    }
}
