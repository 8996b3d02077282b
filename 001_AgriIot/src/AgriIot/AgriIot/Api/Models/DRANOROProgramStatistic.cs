/*
 * Statistic row for one program run, with the same run fields as DRANOROProgramRecordSimple except
 * UseFormula, and no valve breakdown.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROProgramStatistic
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int Span { get; set; }
        public double Flow { get; set; }
        public string IrrigateMode { get; set; }
        public string StopReason { get; set; }
        public double DesignFlow { get; set; }
        public string Humidity { get; set; }
    }
}
