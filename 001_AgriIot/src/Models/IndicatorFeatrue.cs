namespace AgriIot.Api.Models
{
    public class IndicatorFeatrue
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Value { get; set; }
    }
}
