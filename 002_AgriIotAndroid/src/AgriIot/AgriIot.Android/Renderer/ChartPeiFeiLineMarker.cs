/*
 * A CustomChartMarker that adds only a list of x values. The list starts empty and can be filled
 * but never replaced.
 */
using System.Collections.Generic;
using Android.Content;

namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// 配肥曲线点的提示框: 时间与数值, 并保存各点的x坐标
    /// </summary>
    public class ChartPeiFeiLineMarker : CustomChartMarker
    {
        public List<float> XAxisValues { get; } = new List<float>();

        public ChartPeiFeiLineMarker(Context context, int layoutResource) : base(context, layoutResource)
        {
        }
    }
}
