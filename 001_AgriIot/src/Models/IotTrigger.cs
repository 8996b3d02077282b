/*
 * Data holder for a saved trigger as listed. Condition, ParamA and ParamB match TriggerInput, but
 * the point is named by PointName instead of by an id.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 触发器
    /// </summary>
    public class IotTrigger
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string PointName { get; set; }

        public string Source { get; set; }

        public int Condition { get; set; }

        public float ParamA { get; set; }

        public float ParamB { get; set; }

        public string Content { get; set; }

        public int Status { get; set; }

        public int Level { get; set; }

        public int PushMode { get; set; }

        public string CreateTime { get; set; }
    }
}
