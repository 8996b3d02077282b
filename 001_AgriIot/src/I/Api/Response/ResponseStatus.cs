namespace AgriIot.Api.Response
{
    /// <summary>
    /// 应答的 Status 值
    /// </summary>
    public static class ResponseStatus
    {
        /// <summary>
        /// 成功
        /// </summary>
        public const int Normal = 0;

        /// <summary>
        /// 登录超时(令牌失效)
        /// </summary>
        public const int AccessTokenExpired = -2;
    }
}
