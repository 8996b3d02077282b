/*
 * A Microcharts entry built from one float value, adding nothing further.
 */
using Microcharts;

namespace AgriIot.Views
{
    /// <summary>
    /// 传感器历史数据曲线上的一个点
    /// </summary>
    public class SensorDataEntry : ChartEntry
    {
        public SensorDataEntry(float value) : base(value)
        {
        }
    }
}
