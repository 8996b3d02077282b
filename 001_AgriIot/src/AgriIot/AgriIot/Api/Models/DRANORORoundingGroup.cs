/*
 * Group with a long id, a name, an OpenSpan value and its RoundingProgramValvePoint entries.
 */
namespace AgriIot.Api.Models
{
    public class DRANORORoundingGroup
    {
        public long Id { get; set; } // id
        public string Name { get; set; }
        public int OpenSpan { get; set; }
        public RoundingProgramValvePoint[] ValvePoints { get; set; }
    }
}
