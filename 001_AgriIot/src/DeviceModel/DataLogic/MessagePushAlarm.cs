namespace AgriIot.DataLogic
{
    /// <summary>
    /// 推送的报警(OnAlarm)
    /// </summary>
    public class MessagePushAlarm
    {
        /// <summary>
        /// 报警内容(语音播报)
        /// </summary>
        public string Content { get; set; }
    }
}
