/*
 * One point on a curve: a float value paired with its time, kept as text.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 曲线上的一个值
    /// </summary>
    public class DataValue
    {
        public float Value { get; set; }

        public string Time { get; set; }
    }
}
