/*
 * Valve point on a device, keyed by an integer id and a register, carrying a float flow and the
 * device's code, name and type.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROValvePoint
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Register { get; set; }
        public float Flow { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
    }
}
