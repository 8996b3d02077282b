namespace AgriIot.Api.Models
{
    /// <summary>
    /// Status is 0 closed, 1 open per its doc comment.
    /// </summary>
    public class IotPumpHouse
    {
        public int Id { get; set; }

        /// <summary>
        /// 灌溉井名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 开闭状态 (0=关闭;1=打开)
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// No unit is stated for Area here. IotLand documents its Area in mu.
        /// </summary>
        public float Area { get; set; }

        /// <summary>
        /// 协议
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// 分组路径
        /// </summary>
        public string GroupPath { get; set; }
    }
}
