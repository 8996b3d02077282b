/*
 * Carries one patrol task as plain properties with no logic: who patrols, which plots, planned and
 * actual times, status and growth cycle. Plots are held three ways, as the LandIds text, the
 * LandNames text and the LandInputs list, and nothing in this class keeps them in step.
 */
using System.Collections.Generic;
using AgriIot.Api.Models;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 巡检任务
    /// </summary>
    public class PatrolTaskModel
    {
        public long Id { get; set; }

        /// <summary>
        /// 巡检人员
        /// </summary>
        public string PeopleInfoId { get; set; }
        public string PeopleInfoName { get; set; }
        public string PersonCard { get; set; }
        public string WorkCard { get; set; }
        public string User { get; set; }

        /// <summary>
        /// 巡检地块(逗号分隔的编号)
        /// </summary>
        public string LandIds { get; set; }

        /// <summary>
        /// 巡检地块名称
        /// </summary>
        public string LandNames { get; set; }

        /// <summary>
        /// 巡检地块
        /// </summary>
        public List<IotMapLand> LandInputs { get; set; }

        /// <summary>
        /// 计划时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// Planned end, kept as text like StartTime; nothing here parses it or checks that it
        /// follows the start.
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 实际时间
        /// </summary>
        public string RealStartTime { get; set; }
        /// <summary>
        /// Actual end, plain text like RealStartTime; any value, including null, is accepted.
        /// </summary>
        public string RealEndTime { get; set; }

        /// <summary>
        /// 任务状态 0 未开始 1 进行中 2 已完成
        /// </summary>
        public int Status { get; set; }
        public string TaskName { get; set; }
        public string Describe { get; set; }

        /// <summary>
        /// 生长周期
        /// </summary>
        public long GrowId { get; set; }
        public string GrowName { get; set; }
        public int CompanyId { get; set; }
        public string CreatedTime { get; set; }
        public int Ignore { get; set; }
    }
}
