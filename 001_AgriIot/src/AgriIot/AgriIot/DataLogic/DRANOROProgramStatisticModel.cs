/*
 * Carries summary figures for one program's runs, with Span in seconds turned into a day-and-time
 * string when it is set.
 */
using System;

namespace AgriIot.DataLogic
{
    public class DRANOROProgramStatisticModel
    {
        private int m_span;

        public string Id { get; set; }

        public string Name { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public int Span
        {
            get
            {
                return m_span;
            }
            set
            {
                m_span = value;
                // The format shows padded days, the literal day character, then hh:mm, so 90000
                // seconds gives 01天01:00; seconds are dropped.
                StrTimeSpan = TimeSpan.FromSeconds(value).ToString(@"dd\天hh\:mm");
            }
        }

        public string StrTimeSpan { get; private set; }

        public double Flow { get; set; }

        public string IrrigateMode { get; set; }

        public string StopReason { get; set; }

        public double DesignFlow { get; set; }

        public string Humidity { get; set; }
    }
}
