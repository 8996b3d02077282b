/*
 * Describes one program with its trigger and timing modes, OpenTimes, start and stop values, MaxV,
 * Factor, RainStop, formula id and status, and links to its trigger points (ProgramTriggerPoint)
 * and valve points (ProgramValvePoint).
 */
namespace AgriIot.Api.Models
{
    public class DRANOROCommonProgram
    {
        public string Id { get; set; }        // Id
        public string Name { get; set; }
        public int TriggerMode { get; set; }
        public int TimingMode { get; set; }
        public int[] OpenTimes { get; set; }
        public ProgramTriggerPoint[] TriggerPoints { get; set; }
        public double StartValue { get; set; }
        public double StopValue { get; set; }
        public int MaxV { get; set; }
        public double Factor { get; set; }
        public int RainStop { get; set; }
        public string FormulaId { get; set; }
        public int Status { get; set; }
        public ProgramValvePoint[] ValvePoints { get; set; }
    }
}
