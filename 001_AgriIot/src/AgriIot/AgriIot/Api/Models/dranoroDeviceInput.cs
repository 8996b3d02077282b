/*
 * Device input naming its gateway as a string, with name, Mac, type id and template id.
 */
namespace AgriIot.Api.Models
{
    public class DRANORODeviceInput
    {
        public string Gateway
        {
            get; set;
        }
        public string Name { get; set; }
        public string Mac { get; set; }       // mac
        public int TypeId { get; set; }
        public int TempletId { get; set; }
    }
}
