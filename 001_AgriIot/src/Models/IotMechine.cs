namespace AgriIot.Api.Models
{
    /// <summary>
    /// 农机(地图位置)
    /// </summary>
    public class IotMechine
    {
        public int Id { get; set; }

        /// <summary>
        /// 农机名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double Lng { get; set; }

        /// <summary>
        /// 状态(1=作业中)
        /// </summary>
        public int Status { get; set; }
    }
}
