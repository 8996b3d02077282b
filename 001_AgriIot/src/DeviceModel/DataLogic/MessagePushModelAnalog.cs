/*
 * Carries one pushed analog reading for a device point; the value arrives as text.
 */
namespace AgriIot.DataLogic
{
    /// <summary>
    /// 推送的模拟量点位值(OnAnalog)
    /// </summary>
    public class MessagePushModelAnalog
    {
        public int DeviceId { get; set; }
        public int PointId { get; set; }
        public string Value { get; set; }
        public string Time { get; set; }
    }
}
