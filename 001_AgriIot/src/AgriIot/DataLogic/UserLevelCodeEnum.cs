/*
 * Assigns codes 1 to 4 to the four user levels.
 */
namespace AgriIot.DataLogic
{
    /// <summary>
    /// 用户级别(大于 3 的用户只能查看)
    /// </summary>
    public enum UserLevelCodeEnum
    {
        Manage = 1,
        Test = 2,
        Operater = 3,
        Observer = 4
    }
}
