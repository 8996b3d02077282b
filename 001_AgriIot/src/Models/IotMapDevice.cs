namespace AgriIot.Api.Models
{
    /// <summary>
    /// CameraId is a string here but an int in IotDevice and DeviceBrif, so copying between them
    /// needs a conversion.
    /// </summary>
    public class IotMapDevice
    {
        public int Id { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        public string ComCode { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        public double Lng { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double Lat { get; set; }

        public int TypeId { get; set; }

        /// <summary>
        /// 设备类型标识
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 视频监控Id
        /// </summary>
        public string CameraId { get; set; }
    }
}
