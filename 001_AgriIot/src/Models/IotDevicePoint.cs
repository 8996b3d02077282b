namespace AgriIot.Api.Models
{
    /// <summary>
    /// 获取设备及点位信息
    /// </summary>
    public class IotDevicePoint
    {
        /// <summary>
        /// 点位ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 点位名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 信号类型 (0=遥信;1=遥测;2=遥控;3=遥调)
        /// </summary>
        public short SignalType { get; set; }

        /// <summary>
        /// 数据类型 (0=short16;1=ushort16;2=long32;3=ulong32; 4=float; 5=bool)
        /// </summary>
        public short DataType { get; set; }

        /// <summary>
        /// 读写方式 (1=只读;2:读写)
        /// </summary>
        public short RwMode { get; set; }

        /// <summary>
        /// 数值
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 上次更新时间
        /// </summary>
        public string UpdateTime { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 设备类型Id
        /// </summary>
        public int DeviceTypeId { get; set; }
        /// <summary>
        /// 设备状态
        /// </summary>
        public int DeviceStatus { get; set; }
        /// <summary>
        /// 设备电池电量
        /// </summary>
        public int DevicePower { get; set; }
        /// <summary>
        /// 设备信号强度
        /// </summary>
        public int DeviceSignal { get; set; }
    }
}
