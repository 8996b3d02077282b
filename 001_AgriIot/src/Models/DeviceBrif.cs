namespace AgriIot.Api.Models
{
    /// <summary>
    /// Short device summary. ComCode identifies a device, and PComCode holds its parent's ComCode,
    /// so the parent link is by code, not by Id.
    /// </summary>
    public class DeviceBrif
    {
        public int Id { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A child device stores this value in its own PComCode.
        /// </summary>
        public string ComCode { get; set; }

        /// <summary>
        /// 设备类型标识
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 类型Id
        /// </summary>
        public int TypeId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 上次更新时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 视频监控Id
        /// </summary>
        public int CameraId { get; set; } 

        /// <summary>
        /// 电池电量
        /// </summary>
        public int Power { get; set; }

        /// <summary>
        /// 网络信令强度
        /// </summary>
        public int Signal { get; set; }

        /// <summary>
        /// 父ComCode
        /// </summary>
        public string PComCode { get; set; }
    }
}
