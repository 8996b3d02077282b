/*
 * Describes a land entry with crop, area, soil type, sort order, a humidity range from LowHumi to
 * HighHumi, a status and its linked points.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROLand
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Crop { get; set; }
        public double Area { get; set; }
        public string SoilType { get; set; }
        public int OrderNo { get; set; }
        public double LowHumi { get; set; }
        public double HighHumi { get; set; }

        public int Status { get; set; }
        public DRANOROLandPoint[] Points { get; set; }
    }
}
