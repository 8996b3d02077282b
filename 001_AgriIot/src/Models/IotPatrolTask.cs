namespace AgriIot.Api.Models
{
    /// <summary>
    /// Status uses 10, 30 and 90, so an unset int (0) matches none of them. LandIds is one
    /// comma-separated string, such as "3,7,12", that callers must split. Planned and actual start
    /// and end times are separate strings.
    /// </summary>
    public class IotPatrolTask
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 负责人主键
        /// </summary>
        public string PeopleInfoId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string PeopleInfoName { get; set; }

        /// <summary>
        /// 个人卡号
        /// </summary>
        public string PersonCard { get; set; }

        /// <summary>
        /// 作业卡号
        /// </summary>
        public string WorkCard { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 地块(多个逗号隔开)
        /// </summary>
        public string LandIds { get; set; }

        /// <summary>
        /// 计划开始时间
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 计划结束时间
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 实际开始时间
        /// </summary>
        public string RealStartTime { get; set; }

        /// <summary>
        /// 实际结束时间
        /// </summary>
        public string RealEndTime { get; set; }

        /// <summary>
        /// 状态(10=未开始;30=进行中;90=完成)
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Describe { get; set; }

        /// <summary>
        /// 生育ID
        /// </summary>
        public long GrowId { get; set; }

        /// <summary>
        /// 生育名称
        /// </summary>
        public string GrowName { get; set; }

        /// <summary>
        /// 公司ID
        /// </summary>
        public int CompanyId { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreatedTime { get; set; }
        /// <summary>
        /// 巡查路线
        /// </summary>
        public int Ignore { get; set; }
    }
}
