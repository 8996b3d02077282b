/*
 * Describes one finished program run for display, keeping start and end times as strings and
 * deriving formatted text from them. TimeSpead builds a start–end range each time it is read. Span
 * and UseFormula fill their text properties only when set, so StrSpan and StrUseFormula stay null
 * until those setters run.
 */
using System;

namespace AgriIot.DataLogic
{
    public class DRANOROProgramRecordSimpleModel
    {
        private int m_span;

        public string Id { get; set; }

        public string Name { get; set; }

        public string StartTime { get; set; }


        public string EndTime { get; set; }


        public string TimeSpead
        {
            get
            {
                // Both strings must parse; if either fails, the raw strings are joined unchanged
                // around the dash.
                if (DateTime.TryParse(StartTime, out DateTime vTime1) &&
                    DateTime.TryParse(EndTime, out DateTime vTime2))
                {
                    // When the run ends on the same calendar day, the end shows only its hh:mm:ss
                    // time after the full start; otherwise both sides show full date and time.
                    if (vTime1.Date == vTime2.Date)
                    {
                        return vTime1.ToString("yyyy-MM-dd HH:mm:ss") + "—" + vTime2.TimeOfDay.ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        return vTime1.ToString("yyyy-MM-dd HH:mm:ss") + "—" + vTime2.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                return StartTime + "—" + EndTime;
            }
        }

        public int Span
        {
            get
            {
                return m_span;
            }
            set
            {
                m_span = value;
                // Span is in seconds, and the hh format drops whole days, so 90061 seconds (1 day,
                // 1 h, 1 min, 1 s) prints 01:01:01.
                StrSpan = TimeSpan.FromSeconds(value).ToString(@"hh\:mm\:ss");
            }
        }

        public string StrSpan { get; private set; }

        public double Flow { get; set; }

        public string IrrigateMode { get; set; }

        public string StopReason { get; set; }

        public double DesignFlow { get; set; }

        public string Humidity { get; set; }

        public string StrUseFormula { get; private set; }

        private int m_useFormula; // 0 不启用 1 启用

        public int UseFormula
        {
            get { return m_useFormula; }
            set
            {
                m_useFormula = value;
                // Only 0 and 1 set text; any other value leaves StrUseFormula as it was, which is
                // null if it was never set.
                switch (value)
                {
                    case 0:
                        StrUseFormula = "无";
                        break;
                    case 1:
                        StrUseFormula = "有";
                        break;
                }
            }
        }


    }
}
