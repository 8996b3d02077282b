namespace AgriIot.Api.Models
{
    /// <summary>
    /// Point definition whose codes match IotDevicePoint and PointEx. Here they are ints rather
    /// than shorts.
    /// </summary>
    public class IotPoint
    {
        public long Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 信号类型(0=遥信;1=遥测;2=遥控;3=遥调)
        /// </summary>
        public int SignalType { get; set; }

        /// <summary>
        /// 数据类型 (0=short16;1=ushort16;2=long32;3=ulong32; 4=float; 5=bool)
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// 读写方式 (1=只读;2:读写)
        /// </summary>
        public int RwMode { get; set; }
        /// <summary>
        /// 是否存数 (0=不存储;1=定时存储;2=变位存储)
        /// </summary>
        public int Store { get; set; }
        /// <summary>
        /// Value is text whatever DataType says, so a bool point (5) and a float point (4) both
        /// carry strings.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Defaults to empty rather than null, so appending a unit needs no null check.
        /// </summary>
        public string Unit { get; set; } = string.Empty;
        public string UpdateTime { get; set; }
    }
}
