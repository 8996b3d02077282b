namespace AgriIot.Api.Models
{
    /// <summary>
    /// LED设备视图模型
    /// </summary>
    public class LEDDevices
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 通信标识
        /// </summary>
        public string ComCode { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double Lng { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 设备类型标识
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 设备离线告警
        /// </summary>
        public bool OffAlm { get; set; }
        /// <summary>
        /// 设备故障告警
        /// </summary>
        public bool DevAlm { get; set; }
        /// <summary>
        /// 数据故障告警
        /// </summary>
        public bool DatAlm { get; set; }
        /// <summary>
        /// 上次更新时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 视频监控Id
        /// </summary>
        public int VideoId { get; set; }
        /// <summary>
        /// 分屏模板Id
        /// </summary>
        public int RegionId { get; set; }
    }
}
