/*
 * Detail of a timed program: the list fields plus its spans and points.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 定时程序详情
    /// </summary>
    public class TimingProgramView : TimingProgramBrif
    {
        public TimingSpan[] Spans { get; set; }

        public DevicePoint[] Points { get; set; }
    }
}
