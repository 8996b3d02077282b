/*
 * Plain crop record with a string id, a name and a description.
 */
namespace AgriIot.Api.Models
{
    public class Crop
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
