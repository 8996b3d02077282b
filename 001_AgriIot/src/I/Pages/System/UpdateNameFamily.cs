/*
 * Names which single field of the user's profile an edit changes.
 */
namespace AgriIot.Pages.System
{
    public enum UserModifyEnum
    {
        U_RealName,
        U_NickName,
        U_Phone,
        U_Wechat,
        U_Email
    }
}
