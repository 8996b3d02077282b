/*
 * Plain data holder for a map location: two doubles and an address string.
 */
namespace AgriIot.Api.Models
{
    public class IotMapLocation
    {
        /// <summary>
        /// 经度
        /// </summary>
        public double Lng { get; set; }

        public double Lat { get; set; }
        public string Address { get; set; }
    }
}
