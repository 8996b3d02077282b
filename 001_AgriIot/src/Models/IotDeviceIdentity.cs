namespace AgriIot.Api.Models
{
    /// <summary>
    /// Identity subset of a device: codes, type, group path and protocol, without status or
    /// readings.
    /// </summary>
    public class IotDeviceIdentity
    {
        public int Id { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        public string ComCode { get; set; }
        
        /// <summary>
        /// 类型Id
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// 设备类型标识
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 父ComCode
        /// </summary>
        public string PComCode { get; set; }
        /// <summary>
        /// 协议
        /// </summary>
        public string Protocol { get; set; }
    }
}
