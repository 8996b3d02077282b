/*
 * Groups EC and pH record series, each with its own set value as a double.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROFertilizerPlot
    {
        public DRANORODataRecord[] EcData { get; set; }
        public DRANORODataRecord[] PhData { get; set; }
        public double EcSet { get; set; }
        public double PhSet { get; set; }
    }
}
