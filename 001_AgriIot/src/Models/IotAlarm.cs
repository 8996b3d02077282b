namespace AgriIot.Api.Models
{
    /// <summary>
    /// Status codes run 2 to 5 per the doc comment. Category numbers carry different labels here
    /// than in IotRecordEx, so check which set a caller means before mapping. Times are strings, so
    /// sorting them depends on their text format.
    /// </summary>
    public class IotAlarm
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 报警时间
        /// </summary>
        public string AlarmTime { get; set; }

        /// <summary>
        /// 类别 (0=设备告警;1=阈值告警;2=预警)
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
        /// 截止时间
        /// </summary>
        public string DueTime { get; set; }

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
        /// 报警状态(2=未经处理; 3=已经确认(标志位); 4=处理结果提交; 5=已经处理(评价))
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string Acker { get; set; }

        /// <summary>
        /// 确认时间
        /// </summary>
        public string AckTime { get; set; }
    }

    /// <summary>
    /// Category here is the handling outcome (0 to 3), not the alarm category. Level uses the same
    /// 1 to 5 scale as IotAlarm.
    /// </summary>
    public class IotHandleInput
    {
        /// <summary>
        /// 类别 (0=收到且暂时不处理;1=维护人员已到达需要现场处理; 2=已经处理; 3=误报警, 忽略)
        /// </summary>
        public int Category { get; set; }

        /// <summary>
        /// 报警级别 (1-5, 5:最紧急 1:最不紧急, 系统默认4)
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 报警内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 图片列表
        /// </summary>
        public string Image { get; set; }
    }

    /// <summary>
    /// Score is documented as 1 to 100 but nothing here enforces it. An omitted Score binds as 0,
    /// which is outside that range.
    /// </summary>
    public class IotGradeInput
    {
        /// <summary>
        /// 评分 (1-100分)
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// 评分内容
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// Full alarm record with its handling and grading fields. Status adds -1 for a cleared alarm
    /// to IotAlarm's 2 to 5. When a field is not set, its string stays null and GradeScore stays 0.
    /// </summary>
    public class IotRecordEx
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
        /// 确认人
        /// </summary>
        public string Acker { get; set; }

        /// <summary>
        /// 确认时间
        /// </summary>
        public string AckTime { get; set; }

        /// <summary>
        /// 处理人
        /// </summary>
        public string Handler { get; set; }

        /// <summary>
        /// 处理内容
        /// </summary>
        public string HandleContent { get; set; }

        /// <summary>
        /// 处理图片
        /// </summary>
        public string HandleImage { get; set; }

        /// <summary>
        /// 处理时间
        /// </summary>
        public string HandleTime { get; set; }

        /// <summary>
        /// 评价人
        /// </summary>
        public string Grader { get; set; }

        /// <summary>
        /// 评价内容
        /// </summary>
        public string GradeContent { get; set; }

        /// <summary>
        /// 评分 (1-100分)
        /// </summary>
        public int GradeScore { get; set; }

        /// <summary>
        /// 评价时间
        /// </summary>
        public string GradeTime { get; set; }
    }

    /// <summary>
    /// Carries only a Category, using the codes documented on IotRecordEx.Category.
    /// </summary>
    public class IotIgnoreInput
    {
        /// <summary>
        /// 类别 (0=开关量告警;1=阈值告警;2=策略告警)
        /// </summary>
        public int Category { get; set; }
    }
}
