/*
 * Request body for creating or editing a timed program. Dates stay strings, and spans and points
 * are arrays shaped like those in TimingProgramView.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 定时程序(新增/修改)
    /// </summary>
    public class TimingProgramInput
    {
        public string Name { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        /// <summary>
        /// 间隔天数
        /// </summary>
        public int Mode { get; set; }

        public TimingSpan[] Spans { get; set; }

        public DevicePoint[] Points { get; set; }
    }
}
