namespace AgriIot.Api.Models
{
    /// <summary>
    /// Land record with Area in mu and Status 0 closed, 1 open per its doc comment. Only the upper
    /// moisture limit HighHumi is held here.
    /// </summary>
    public class IotLand
    {
        public string Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 作物类型
        /// </summary>
        public string Crop { get; set; }

        /// <summary>
        /// 面积(亩)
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
        /// 地块状态（0:已关闭;1:已打开）
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 含水率保护上限
        /// </summary>
        public float HighHumi { get; set; }
        /// <summary>
        /// Kept as a string, not a DateTime.
        /// </summary>
        public string CreateTime { get; set; }
    }
}
