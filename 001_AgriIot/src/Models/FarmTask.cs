namespace AgriIot.Api.Models
{
    /// <summary>
    /// 生长周期内的农事任务
    /// </summary>
    public class FarmTask
    {
        public string Id { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public string Start { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string End { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string Images { get; set; }

        /// <summary>
        /// 农事内容
        /// </summary>
        public string Content { get; set; }
    }
}
