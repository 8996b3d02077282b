/*
 * Plain data holder for one indicator reading, with its value, unit, bounds, update time and point
 * id.
 */
namespace AgriIot.Api.Models
{
    public class IndicatorFeatrue
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Value is a string and DataType a separate int; nothing here converts between them.
        /// </summary>
        public string Value { get; set; }
        public string Id { get; set; }
        public int DataType { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Nothing here checks that Low is at most High.
        /// </summary>
        public double Low { get; set; }
        public double High { get; set; }
        public string UpdateTime { get; set; }
        public long PointId { get; set; }
        public int Status { get; set; }
    }
}
