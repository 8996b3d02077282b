/*
 * Full gateway record with id, name, Mac and integer LinkMode, SerialPort, OfflineLimit and
 * Category settings.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROGateway
    {
        public string Id { get; set; }        // id
        public string Name { get; set; }
        public string Mac { get; set; }       // mac
        public int LinkMode { get; set; }
        public int SerialPort { get; set; }
        public int OfflineLimit { get; set; }
        public int Category { get; set; }
    }
}
