/*
 * Brief template entry with an integer id, a name and its point count.
 */
namespace AgriIot.Api.Models
{
    public class DataTempletBrif
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PointCount { get; set; }
    }
}
