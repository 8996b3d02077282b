/*
 * Request body for creating a trigger. The point is given by PointId, Condition chooses the
 * comparison, ParamA and ParamB hold its parameters, and liaisons lists the contacts attached to
 * the trigger.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 新增触发器
    /// </summary>
    public class TriggerInput
    {
        public string Name { get; set; }

        public string Source { get; set; }

        public long PointId { get; set; }

        /// <summary>
        /// 0 开关OFF 1 开关ON 2 小于 3 大于 4 范围内 5 范围外 6 等于
        /// </summary>
        public int Condition { get; set; }

        public float ParamA { get; set; }

        public float ParamB { get; set; }

        public string Content { get; set; }

        public int Status { get; set; }

        public int Level { get; set; }

        public int PushMode { get; set; }

        public IotLiaisons[] liaisons { get; set; }
    }
}
