/*
 * One sample with a long id, value and time as strings, and an integer quality.
 */
namespace AgriIot.Api.Models
{
    public class DRANORODataRecord
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public int Quality { get; set; }
        public string Time { get; set; }
    }
}
