/*
 * Per-valve run result whose Span setter also fills the display string StrTimeSpan.
 */
using System;

namespace AgriIot.Api.Models
{
    public class DRANOROValveStatistic
    {
        public string Name { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        private int m_span;
        public int Span
        {
            get { return m_span; }
            // Treats the value as seconds and formats it as hh:mm:ss, so 3725 gives 01:02:05; hh
            // holds only the hours part, so 90000 (one day, one hour) gives 01:00:00.
            set { m_span = value; StrTimeSpan = TimeSpan.FromSeconds(value).ToString(@"hh\:mm\:ss"); }
        }
        /// <summary>
        /// Stays null until Span is first assigned, since only the Span setter writes it.
        /// </summary>
        public string StrTimeSpan { get; private set; }
        public double Flow { get; set; }
    }
}
