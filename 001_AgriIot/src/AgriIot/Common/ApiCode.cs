namespace AgriIot.Common
{
    /// <summary>
    /// 接口返回状态(0 成功)
    /// </summary>
    public static class ApiCode
    {
        public const int Ok = 0;
    }

    /// <summary>
    /// 接口返回状态: 0 成功, -2 登录超时, -10 网络异常
    /// </summary>
    public static class ResultCode
    {
        public const int Success = 0;
        public const int TokenUnvalid = -2;
        public const int ServerError = -10;
    }
}
