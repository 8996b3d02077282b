/*
 * Plain data holder for a disaster record; every property has a public getter and setter and no
 * logic.
 */
namespace AgriIot.Api.Models
{
    public class Disaster
    {
        public string Id { get; set; }
        public int Category { get; set; }
        public string Name { get; set; }
        public string Feature { get; set; }
        public string Content { get; set; }
        public string Image { get; set; }
        public string ExpertId { get; set; }
        /// <summary>
        /// ExpertId and Expert are separate strings, and nothing here keeps them consistent.
        /// </summary>
        public string Expert { get; set; }
        public string Status { get; set; }
        public string CreatedTime { get; set; }
    }
}
