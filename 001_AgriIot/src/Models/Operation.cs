namespace AgriIot.Api.Models
{
    /// <summary>
    /// 定时方案的操作(DescriablizeJson.DescriablizeTimingOperationsGroupsFromJson 的元素;
    /// 程序里没有读它的成员, 所以只有类型本身)
    /// </summary>
    public class Operation
    {
    }
}
