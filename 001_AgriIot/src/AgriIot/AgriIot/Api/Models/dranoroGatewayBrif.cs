/*
 * Short gateway form that keeps name, Mac, OfflineLimit and Category but has no id.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROGatewayBrif
    {
        public string Name { get; set; }
        public string Mac { get; set; }       // mac
        public int OfflineLimit { get; set; }
        public int Category { get; set; }
    }
}
