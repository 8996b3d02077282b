/*
 * Holds one constant message that asks the user to log in again.
 */
namespace AgriIot.Api
{
    /// <summary>
    /// 接口提示信息
    /// </summary>
    public static class Constants
    {
        public const string ErrMsgUnauthorize = "登录超时，请重新登录";
    }
}
