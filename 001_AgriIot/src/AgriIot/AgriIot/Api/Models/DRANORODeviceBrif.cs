/*
 * Two device descriptions: DRANORODeviceBrif is the short form with the OffAlm flag and OrderNo,
 * and DRANORODeviceEx adds model, status, protocol, creation time and template id.
 */
namespace AgriIot.Api.Models
{
    public class DRANORODeviceBrif
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public int TypeId { get; set; }
        public string DeviceType { get; set; }
        public bool OffAlm { get; set; }
        public string LastTime { get; set; }
        public string Image { get; set; }
        public int OrderNo { get; set; }
    }

    /// <summary>
    /// Repeats Id, Name, ComCode, TypeId, DeviceType, LastTime and Image from DRANORODeviceBrif as
    /// a separate class, so a change to one class does not carry over to the other.
    /// </summary>
    public class DRANORODeviceEx
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public int TypeId { get; set; }
        public string DeviceType { get; set; }
        public string Model { get; set; }
        public int Status { get; set; }
        public string LastTime { get; set; }
        public string Protocol { get; set; }
        public string Image { get; set; }
        public string CreateTime { get; set; }
        public int TempletId { get; set; }
    }
}
