namespace AgriIot.Api.Models
{
    /// <summary>
    /// 摄像机简要信息(DescriablizeJson.DescriablizeArrayVideoBrifFromJson 的元素;
    /// 程序里没有读它的成员, 所以只有类型本身)
    /// </summary>
    public class VideoBrif
    {
    }
}
