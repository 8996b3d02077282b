namespace AgriIot.Api.Models
{
    /// <summary>
    /// 查询实时数据
    /// </summary>
    public class PointEx
    {
        /// <summary>
        /// Id is an int here while IotPoint and IotDevicePoint use long point ids, so an id above
        /// the int range does not fit.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 信号类型(0=遥信;1=遥测;2=遥控;3=遥调)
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

        public string Value { get; set; }

        /// <summary>
        /// Defaults to empty rather than null, like IotPoint.Unit.
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        public string UpdateTime { get; set; }

        public int DeviceId { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }

        public int DeviceTypeId { get; set; }

        /// <summary>
        /// 离线告警标志位
        /// </summary>
        public bool DeviceOffAlm { get; set; }
    }
}
