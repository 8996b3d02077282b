namespace AgriIot.Api.Models
{
    /// <summary>
    /// Identifies a point by Id, its Register, and the DeviceCode of its device. Alarm Source
    /// strings use the DeviceId:Register form instead.
    /// </summary>
    public class PointIdentity
    {
        /// <summary>
        /// 点位ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 寄存器地址
        /// </summary>
        public string Register { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
    }
}
