/*
 * Data holder for one expert video. CreateTime is text, while CreatedTime is a DateTime, which is
 * why System is imported.
 */
using System;

namespace AgriIot.Api.Models
{
    /// <summary>
    /// 专家视频
    /// </summary>
    public class ExpertVideo
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        /// <summary>
        /// 专家姓名
        /// </summary>
        public string Expert { get; set; }

        public string ExpertId { get; set; }

        public string Url { get; set; }

        public string CreateTime { get; set; }

        public DateTime CreatedTime { get; set; }
    }
}
