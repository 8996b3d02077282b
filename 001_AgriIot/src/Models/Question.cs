namespace AgriIot.Api.Models
{
    /// <summary>
    /// Status is -1 deleted, 1 submitted, 2 answered. An unset int reads 0, which matches none of
    /// these. askTime keeps its lower-case name, and the times are strings.
    /// </summary>
    public class Question
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        public string Expert { get; set; }

        /// <summary>
        /// 咨询
        /// </summary>
        public string Asking { get; set; }

        /// <summary>
        /// 照片
        /// </summary>
        public string Photo { get; set; }

        /// <summary>
        /// 询问时间
        /// </summary>
        public string askTime { get; set; }

        /// <summary>
        /// 回答
        /// </summary>
        public string Answer { get; set; }

        /// <summary>
        /// 回答时间
        /// </summary>
        public string AnswerTime { get; set; }

        /// <summary>
        /// 状态(-1=已删除;1=提交;2=已回复)
        /// </summary>
        public int Status { get; set; }
    }
}
