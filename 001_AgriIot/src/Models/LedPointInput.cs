namespace AgriIot.Api.Models
{
    /// <summary>
    /// Pairs a name with a point by PointId. The name is not checked against the point's own name.
    /// </summary>
    public class LedPointInput
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 点位Id
        /// </summary>
        public long PointId { get; set; }
    }
}
