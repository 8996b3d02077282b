namespace AgriIot.Api.Models
{
    /// <summary>
    /// Create or update input for a land. Category -1 marks the default land. Any other value,
    /// including an omitted 0, is a regular land. LowHumi/HighHumi, LowTemp/HighTemp and
    /// LowEc/HighEc are not checked for order here. Points is null when not sent.
    /// </summary>
    public class IotLandInput
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        public string Liabler { get; set; }

        /// <summary>
        /// 作物类型
        /// </summary>
        public string Crop { get; set; }

        /// <summary>
        /// 作物品种
        /// </summary>
        public string Variety { get; set; }

        /// <summary>
        /// 种植亩数
        /// </summary>
        public float Amount { get; set; }

        /// <summary>
        /// 种植时间
        /// </summary>
        public string PlantTime { get; set; }

        /// <summary>
        /// 预估产量(吨)
        /// </summary>
        public float PredictYield { get; set; }

        /// <summary>
        /// 面积（亩）
        /// </summary>
        public float Area { get; set; }

        /// <summary>
        /// 土壤类型
        /// </summary>
        public string SoilType { get; set; }

        /// <summary>
        /// 用水类型
        /// </summary>
        public string WaterType { get; set; }

        /// <summary>
        /// 含水率保护下限
        /// </summary>
        public float LowHumi { get; set; }

        /// <summary>
        /// 含水率保护上限
        /// </summary>
        public float HighHumi { get; set; }

        /// <summary>
        /// 最高温度
        /// </summary>
        public float HighTemp { get; set; }

        /// <summary>
        /// 最低温度
        /// </summary>
        public float LowTemp { get; set; }

        /// <summary>
        /// ec最小
        /// </summary>
        public float LowEc { get; set; }

        /// <summary>
        /// ec最大
        /// </summary>
        public float HighEc { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// -1:代表默认地块; 其它值为常规地块
        /// </summary>
        public int Category { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 排序(默认排序)
        /// </summary>
        public int OrderNo { get; set; }

        /// <summary>
        /// 绑定点位信息
        /// </summary>
        public PointIdentity[] Points { get; set; }
    }
}
