namespace AgriIot.Api.Models
{
    /// <summary>
    /// 地图上的地块
    /// </summary>
    public class IotMapLand
    {
        public string Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// 地块状态（0:已关闭;1:已打开）
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 土壤类型
        /// </summary>
        public string SoilType { get; set; }

        /// <summary>
        /// 作物类型
        /// </summary>
        public string Crop { get; set; }

        /// <summary>
        /// 面积(亩)
        /// </summary>
        public float Area { get; set; }

        /// <summary>
        /// 海拔
        /// </summary>
        public float Altitude { get; set; }
    }
}
