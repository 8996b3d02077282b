/*
 * List row for a timed program. TimingProgramView extends it with spans and points for the detail
 * view.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 定时程序列表项
    /// </summary>
    public class TimingProgramBrif
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public int Mode { get; set; }

        public int Status { get; set; }

        public string CreateTime { get; set; }
    }
}
