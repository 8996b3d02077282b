namespace AgriIot.Api.Models
{
    /// <summary>
    /// List view of IotLink without PointId, CreateTime or the linked points. Condition and
    /// AlarmMode use the same codes as there.
    /// </summary>
    public class LinkageBrif
    {
        public int Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 源设备名称
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// 源点位名称
        /// </summary>
        public string PointName { get; set; }

        /// <summary>
        /// 规则 (0=相等时觸發;1=大于时触发; 2=小于时触发; 3=大于等于时触发; 4=小于等于时触发; 5=不相等时触发; 6=范围内触发; 7=范围外触发)
        /// </summary>
        public int Condition { get; set; }

        /// <summary>
        /// 触发值
        /// </summary>
        public float Param1 { get; set; }

        /// <summary>
        /// 最大值
        /// </summary>
        public float Param2 { get; set; }

        /// <summary>
        /// 联动模式(0=变位; 1=脉冲; 2=周期闪烁 )
        /// </summary>
        public int AlarmMode { get; set; }

        /// <summary>
        /// 联动开关
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
