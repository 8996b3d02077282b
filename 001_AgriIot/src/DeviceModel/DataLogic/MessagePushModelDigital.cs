/*
 * Carries one pushed digital reading for a device point; the value is an integer.
 */
namespace AgriIot.DataLogic
{
    /// <summary>
    /// 推送的开关量点位值(OnDigital)
    /// </summary>
    public class MessagePushModelDigital
    {
        public int DeviceId { get; set; }
        public int PointId { get; set; }
        public int Value { get; set; }
        public string Time { get; set; }
    }
}
