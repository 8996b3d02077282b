namespace AgriIot.Api.Models
{
    /// <summary>
    /// 农事物资分析列表
    /// </summary>
    public class GoodsCost
    {
        /// <summary>
        /// 分析ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 物资成本
        /// </summary>
        public float Total { get; set; }
        /// <summary>
        /// 地块ID
        /// </summary>
        public int LandId { get; set; }
        /// <summary>
        /// 地块名称
        /// </summary>
        public string LandName { get; set; }
        /// <summary>
        /// 周期主键
        /// </summary>
        public string PeriodsId { get; set; }
        /// <summary>
        /// 周期名称
        /// </summary>
        public string PeriodsName { get; set; }
        /// <summary>
        /// 物资Id
        /// </summary>
        public long GoodsId { get; set; }
        /// <summary>
        /// 物资名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public int CompanyId { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreatedTime { get; set; }
    }
    
}
