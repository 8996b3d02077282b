namespace AgriIot.Api.Models
{
    /// <summary>
    /// Patrol result row. LandId is a string here while GoodsCost uses an int LandId. GrowId and
    /// PatrolTaskId tie the row to a growth stage and a patrol task. CreatedTime is a string.
    /// </summary>
    public class IotPatrolResult
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 影像路径
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// 文字描述
        /// </summary>
        public string Describe { get; set; }

        /// <summary>
        /// 地块Id
        /// </summary>
        public string LandId { get; set; }

        /// <summary>
        /// 地块名称
        /// </summary>
        public string LandName { get; set; }

        /// <summary>
        /// 株高
        /// </summary>
        public float PlantHeight { get; set; }

        /// <summary>
        /// 株宽
        /// </summary>
        public float PlantWidth { get; set; }

        /// <summary>
        /// 叶片数
        /// </summary>
        public float LeafNum { get; set; }

        /// <summary>
        /// 萌芽率
        /// </summary>
        public float EmeRate { get; set; }

        /// <summary>
        /// 巡查员
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 生育ID
        /// </summary>
        public long GrowId { get; set; }

        /// <summary>
        /// 生育名称
        /// </summary>
        public string GrowName { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 巡查任务ID
        /// </summary>
        public long PatrolTaskId { get; set; }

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
