/*
 * Defines a trigger bound to one device register by device code and point register, with an
 * integer Cdtn, two double parameters ParamA and ParamB, an alarm level and a status.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROTrigger
    {
        public string Id { get; set; }        // id
        public string Name { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string PointName { get; set; }
        public string PointRegister { get; set; }
        public int Cdtn { get; set; }
        public double ParamA { get; set; }
        public double ParamB { get; set; }
        public int AlarmLevel { get; set; }
        public int Status { get; set; }
    }
}
