/*
 * Describes a rounding program with trigger mode, a start date string and an integer StartTime,
 * trigger points, start and stop values, MaxV, cycle count and interval, Factor, RainStop, formula
 * id and status; unlike DRANOROCommonProgram it holds no valve points.
 */
namespace AgriIot.Api.Models
{
    public class RoundingProgram
    {
        public string Id { get; set; }        // Id
        public string Name { get; set; }
        public int TriggerMode { get; set; }
        public string StartDate { get; set; }
        public int StartTime { get; set; }
        public ProgramTriggerPoint[] TriggerPoints { get; set; }
        public double StartValue { get; set; }
        public double StopValue { get; set; }
        public int MaxV { get; set; }
        public int CycleCount { get; set; }
        public int CycleInterval { get; set; }
        public double Factor { get; set; }
        public int RainStop { get; set; }
        public string FormulaId { get; set; }
        public int Status { get; set; }
    }
}
