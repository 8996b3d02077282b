/*
 * Flattens one time point into a single row: a time string and six float values, Value1 to Value6,
 * shown side by side.
 */
namespace AgriIot.Pages.Home
{
    /// <summary>
    /// 六层温湿度历史数据的一行(一个时间点的6个值)
    /// </summary>
    public class DoubleListChangeOneListModel
    {
        public string Time { get; set; }
        public float Value1 { get; set; }
        public float Value2 { get; set; }
        public float Value3 { get; set; }
        public float Value4 { get; set; }
        public float Value5 { get; set; }
        public float Value6 { get; set; }
    }
}
