/*
 * Device with its name, code and type, and a lowercase-named points array of PointIdentifier
 * entries.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROPointDevice
    {
        public string Name { get; set; }
        public string ComCode { get; set; }
        public string DeviceType { get; set; }
        public PointIdentifier[] points { get; set; }
    }
}
