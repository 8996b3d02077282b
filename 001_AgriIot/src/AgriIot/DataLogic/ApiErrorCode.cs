namespace AgriIot.DataLogic
{
    /// <summary>
    /// 接口返回状态(0 正常)
    /// </summary>
    public enum ApiErrorCode
    {
        Normal = 0
    }

    /// <summary>
    /// 接口返回状态(0 成功)
    /// </summary>
    public static class ReturnStatus
    {
        public const int OK = 0;
    }

    /// <summary>
    /// 用户角色:级别大于普通用户的只能查看
    /// </summary>
    public enum RoleType
    {
        普通用户 = 3
    }
}
