/*
 * Data holder for one expert technology article. CreateTime and CreatedTime are separate string
 * properties, and neither is parsed.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 专家发布的种植技术
    /// </summary>
    public class ExpertTechnology
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// 专家姓名
        /// </summary>
        public string Expert { get; set; }

        public string ExpertId { get; set; }

        public string CreateTime { get; set; }

        public string CreatedTime { get; set; }
    }
}
