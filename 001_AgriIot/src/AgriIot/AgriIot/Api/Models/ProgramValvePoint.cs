/*
 * Valve register within a program, identified by register and device code, with integer OpenSpan,
 * Seep, CycleRun and SeepSpan settings.
 */
namespace AgriIot.Api.Models
{
    public class ProgramValvePoint
    {
        public string Name { get; set; }
        public string Register { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public int OpenSpan { get; set; }
        public int Seep { get; set; }
        public int CycleRun { get; set; }
        public int SeepSpan { get; set; }
    }
}
