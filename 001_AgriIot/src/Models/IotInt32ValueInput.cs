namespace AgriIot.Api.Models
{
    /// <summary>
    /// Wraps a single int Value, which is zero when unset.
    /// </summary>
    public class IotInt32ValueInput
    {
        public int Value { get; set; }
    }
}
