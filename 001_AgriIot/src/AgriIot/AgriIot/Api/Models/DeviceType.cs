/*
 * Device type entry with an image, a linked template id, an integer TypeGroup and a description.
 */
namespace AgriIot.Api.Models
{
    public class DeviceType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public int TempletId { get; set; }
        public int TypeGroup { get; set; }
        public string Description { get; set; }
    }
}
