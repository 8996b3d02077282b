/*
 * Carries one alarm entry: its id, its time as a string, integer Category, Type and Level codes,
 * and name, source and content text.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROAlarm
    {
        public string Id { get; set; }
        public string Time { get; set; }
        public int Category { get; set; }
        public int Type { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string Content { get; set; }
    }
}
