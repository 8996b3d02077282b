namespace AgriIot.Api.Models
{
    /// <summary>
    /// Wraps a single bool Value, which is false when unset.
    /// </summary>
    public class IotBoolValueInput
    {
        public bool Value { get; set; }
    }
}
