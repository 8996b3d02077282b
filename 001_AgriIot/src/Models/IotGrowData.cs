namespace AgriIot.Api.Models
{
    /// <summary>
    /// Growth measurements tied to a growth stage by GrowId. Units follow the field comments (cm,
    /// leaves, percent). LeafNum is a float, so fractional counts are not rejected here.
    /// </summary>
    public class IotGrowData
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 株高（cm）
        /// </summary>
        public float PlantHeight { get; set; }

        /// <summary>
        /// 株宽（cm）
        /// </summary>
        public float PlantWidth { get; set; }

        /// <summary>
        /// 叶片数（片）
        /// </summary>
        public float LeafNum { get; set; }

        /// <summary>
        /// 萌芽率（%）
        /// </summary>
        public float EmeRate { get; set; }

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
        /// 日期
        /// </summary>
        public string CreatedTime { get; set; }
    }
}
