namespace AgriIot.Api.Models
{
    /// <summary>
    /// Every measure here is a string, including JobTime in minutes and JobArea in mu. Sums or
    /// sorts need parsing first, because as text "120" sorts before "90".
    /// </summary>
    public class IotWorkModel
    {
        /// <summary>
        /// 作业编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber { get; set; }

        /// <summary>
        /// 作业时长(分钟)
        /// </summary>
        public string JobTime { get; set; }

        /// <summary>
        /// 作业开始时间
        /// </summary>
        public string JobStartTiem { get; set; }

        /// <summary>
        /// 作业结束时间
        /// </summary>
        public string JobEndTime { get; set; }

        /// <summary>
        /// 作业类型
        /// </summary>
        public string JobType { get; set; }

        /// <summary>
        /// 作业面积(亩)
        /// </summary>
        public string JobArea { get; set; }

        /// <summary>
        /// 平均深度
        /// </summary>
        public string AverDepth { get; set; }

        /// <summary>
        /// 经纬度
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 最大深度
        /// </summary>
        public string MaxDepth { get; set; }

        /// <summary>
        /// 最小深度
        /// </summary>
        public string MinDepth { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string AreaBlob { get; set; }

    }

}
