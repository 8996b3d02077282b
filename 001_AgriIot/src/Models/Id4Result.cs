namespace AgriIot.Api.Models
{
    /// <summary>
    /// 身份认证服务(connect/token)返回的令牌
    /// </summary>
    public class Id4Result
    {
        /// <summary>
        /// 访问令牌
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// 有效期(秒)
        /// </summary>
        public int expires_in { get; set; }

        /// <summary>
        /// 令牌类型(Bearer)
        /// </summary>
        public string token_type { get; set; }
    }
}
