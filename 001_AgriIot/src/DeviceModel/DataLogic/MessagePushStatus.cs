namespace AgriIot.DataLogic
{
    /// <summary>
    /// 推送的运行状态(OnStatus)：田块、普通程序、轮灌程序、泵房
    /// </summary>
    public class MessagePushStatus
    {
        /// <summary>
        /// 来源(land, common_program, rounding_program, pump_house)
        /// </summary>
        public string Source { get; set; }
        public string Id { get; set; }
        public int Value { get; set; }
    }
}
