namespace AgriIot.Api.Models
{
    /// <summary>
    /// 生育期
    /// </summary>
    public class IotGrowCycle
    {
        /// <summary>
        /// 生育ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 生育名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }
    }
}
