/*
 * Data holder for a device protocol's name and description.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 设备协议
    /// </summary>
    public class Protocol
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
