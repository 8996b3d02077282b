/*
 * Plain settable data holder for a named period with a range string.
 */
namespace AgriIot.Api.Models
{
    public class CurrentPeriod
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Range { get; set; }
        /// <summary>
        /// Each entry is an IndicatorFeatrue; null until assigned.
        /// </summary>
        public IndicatorFeatrue[] Features { get; set; }
        public string CropImage { get; set; }
    }
}
