/*
 * One log line: a time string and its text content.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROLog
    {
        public string Time { get; set; }
        public string Content { get; set; }
    }
}
