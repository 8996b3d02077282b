namespace AgriIot.Api.Models
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public class IotDeviceType
    {
        public int Id { get; set; }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类型图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
}
