/*
 * Device register used as a trigger point, identified by register and device code.
 */
namespace AgriIot.Api.Models
{
    public class ProgramTriggerPoint
    {
        public string Name { get; set; }
        public string Register { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
    }
}
