namespace AgriIot.Api.Models
{
    /// <summary>
    /// 农机详情
    /// </summary>
    public class IotMechineInfo
    {
        /// <summary>
        /// 农机名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber { get; set; }

        /// <summary>
        /// 农机型号
        /// </summary>
        public string MachieMode { get; set; }

        /// <summary>
        /// 农机类型
        /// </summary>
        public string MachineType { get; set; }

        /// <summary>
        /// SIM卡号
        /// </summary>
        public string SimNumber { get; set; }

        /// <summary>
        /// 机具幅宽
        /// </summary>
        public float ToolWidth { get; set; }

        /// <summary>
        /// 作业深度
        /// </summary>
        public float JobDepth { get; set; }

        /// <summary>
        /// 驾驶员
        /// </summary>
        public string DriverId { get; set; }

        /// <summary>
        /// 终端型号
        /// </summary>
        public string TerminalModel { get; set; }

        /// <summary>
        /// 所属分组
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double Lng { get; set; }
    }
}
