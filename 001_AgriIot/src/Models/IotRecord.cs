namespace AgriIot.Api.Models
{
    /// <summary>
    /// 历史报警记录(分页列表的一行)
    /// </summary>
    public class IotRecord
    {
        public string Id { get; set; }

        /// <summary>
        /// 报警时间
        /// </summary>
        public string AlarmTime { get; set; }

        /// <summary>
        /// 类别 (0=开关量告警;1=阈值告警;2=策略告警)
        /// </summary>
        public int Category { get; set; }

        /// <summary>
        /// 类型 (0=自动;1=人工)
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 报警级别 (1-5, 5:最紧急 1:最不紧急, 系统默认4)
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 报警名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 告警来源(DeviceId:Register)
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 报警内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 处理状态(-1=报警清除; 2=未经处理; 3=已经确认(标志位); 4=处理结果提交; 5=已经处理(评价))
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 确认时间
        /// </summary>
        public string AckTime { get; set; }

        /// <summary>
        /// 处理时间
        /// </summary>
        public string HandleTime { get; set; }

        /// <summary>
        /// 评分 (1-100分)
        /// </summary>
        public int GradeScore { get; set; }
    }
}
