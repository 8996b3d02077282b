/*
 * Records one program run with start and end times as strings, span, actual flow against design
 * flow, irrigation mode, stop reason and humidity, plus per-valve results as DRANOROValveStatistic
 * entries.
 */
using System;

namespace AgriIot.Api.Models
{
    public class DRANOROProgramRecord
    {
        public string Name { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int Span { get; set; }
        public double Flow { get; set; }
        public string IrrigateMode { get; set; }
        public string StopReason { get; set; }
        public double DesignFlow { get; set; }
        public string Humidity { get; set; }
        public DRANOROValveStatistic[] ValveStatistics { get; set; }
    }
}
