namespace AgriIot.Api.Models
{
    /// <summary>
    /// All query fields are strings, including Lng, Lat and Depth, so any parsing happens outside
    /// this class.
    /// </summary>
    public class IotHistoryInput
    {
        /// <summary>
        /// 数据上传时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 坐标经度
        /// </summary>
        public string Lng { get; set; }

        /// <summary>
        /// 坐标纬度
        /// </summary>
        public string Lat { get; set; }

        /// <summary>
        /// 深度
        /// </summary>
        public string Depth { get; set; }
    }
}
