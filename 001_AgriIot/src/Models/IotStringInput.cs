namespace AgriIot.Api.Models
{
    /// <summary>
    /// An omitted Value stays null, not an empty string.
    /// </summary>
    public class IotStringInput
    {
        public string Value { get; set; }
    }
}
