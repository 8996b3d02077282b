/*
 * Order request linking crop and expert ids with content and start and end times as strings.
 */
namespace AgriIot.Api.Models
{
    public class OrderInput
    {
        public string CropId { get; set; }

        public string ExpertId { get; set; }

        public string Content { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }
    }
}
