namespace AgriIot.Api.Models
{
    /// <summary>
    /// Editable device fields only. An omitted OrderNo binds as 0.
    /// </summary>
    public class IotDeviceModifyInput
    {

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int OrderNo { get; set; }
    }
}
