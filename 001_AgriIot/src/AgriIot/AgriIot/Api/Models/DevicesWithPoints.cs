/*
 * Device snapshot with status, last time, integer Power and Signal, a PComCode string and its
 * IotPoint array.
 */
namespace AgriIot.Api.Models
{
    public class DeviceWithPoints
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public int Status { get; set; }
        public string LastTime { get; set; }
        public int Power { get; set; }
        public int Signal { get; set; }
        public string PComCode { get; set; }
        public IotPoint[] Points { get; set; }
    }
}
