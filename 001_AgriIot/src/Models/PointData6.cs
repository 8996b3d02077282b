/*
 * Six values taken at the same moment, with the time kept as text. It has the same shape as
 * DoubleListChangeOneListModel.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 六个点位同一时刻的值(多层土壤温湿度)
    /// </summary>
    public class PointData6
    {
        public float Value1 { get; set; }

        public float Value2 { get; set; }

        public float Value3 { get; set; }

        public float Value4 { get; set; }

        public float Value5 { get; set; }

        public float Value6 { get; set; }

        public string Time { get; set; }
    }
}
