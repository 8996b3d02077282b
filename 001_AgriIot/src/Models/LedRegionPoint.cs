/*
 * Data holder for one point shown on an LED display, identified by a region number together with
 * device and point names.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// LED 区域的显示点位
    /// </summary>
    public class LedRegionPoint
    {
        public int Id { get; set; }

        /// <summary>
        /// 区域(行)
        /// </summary>
        public int Region { get; set; }

        public string Name { get; set; }

        public string DeviceName { get; set; }

        public string DeviceCode { get; set; }

        public string PointName { get; set; }
    }
}
