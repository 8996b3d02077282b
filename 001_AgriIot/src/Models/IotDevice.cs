namespace AgriIot.Api.Models
{
    /// <summary>
    /// Full device record. Cycle is in seconds, so 300 means one sample every five minutes.
    /// CameraId and TempletId are ints that default to 0 when not set.
    /// </summary>
    public class IotDevice
    {
        public int Id { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Child devices store this value in their PComCode.
        /// </summary>
        public string ComCode { get; set; }

        public string Model { get; set; }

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
        /// 数据采集周期 (单位:秒)
        /// </summary>
        public int Cycle { get; set; }
        /// <summary>
        /// 上次采集时间
        /// </summary>
        public string LastTime { get; set; }
        /// <summary>
        /// 协议
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// 背景图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 电池电量
        /// </summary>
        public int Power { get; set; }

        /// <summary>
        /// 网络信令强度
        /// </summary>
        public int Signal { get; set; }

        /// <summary>
        /// 无线连接状态
        /// </summary>
        public bool IsNetwork { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        public int OrderNo { get; set; }

        /// <summary>
        /// 父ComCode
        /// </summary>
        public string PComCode { get; set; }

        /// <summary>
        /// 视频监控Id
        /// </summary>
        public int CameraId { get; set; }

        /// <summary>
        /// 模板Id
        /// </summary>
        public int TempletId { get; set; }
        public string LinkUrl { get; set; }
        public string CreateTime { get; set; }
    }
}
