/*
 * Input for creating a trigger: the source point, a condition code with two numeric parameters,
 * the message content, status, level, push mode and the contacts to notify.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 触发器输入对象
    /// </summary>
    public class IotTriggerInputEntity
    {
        public string Name { get; set; }

        public string Source { get; set; }

        public int PointId { get; set; }

        public int Condition { get; set; }

        public double ParamA { get; set; }

        public double ParamB { get; set; }

        public string Content { get; set; }

        public int Status { get; set; }

        public int Level { get; set; }

        public int PushMode { get; set; }

        public IotLiaisons[] Liaisons { get; set; }

    }
}
