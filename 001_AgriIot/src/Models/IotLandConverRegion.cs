/*
 * Data holder for one named region with a center array and a jagged coordinate array.
 */
namespace AgriIot.Api.Models
{
    public class IotLandConverRegion
    {
        /// <summary>
        /// 功能自增编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 地块名称
        /// </summary>
        public string landName { get; set; }

        public double[] Center { get; set; }

        /// <summary>
        /// Each inner array is one coordinate entry; lengths are not checked here.
        /// </summary>
        public double[][] Longlat { get; set; }
        
    }
}
