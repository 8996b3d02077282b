/*
 * One device register point with a long id, a name, and the owning device's code and name.
 */
namespace AgriIot.Api.Models
{
    public class DevicePoint
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Register { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
    }
}
