namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// 地图信息窗的适配器(保护区地图保留的字段类型,未设置给地图)
    /// </summary>
    public class AmapInfoWindowAdapter : Java.Lang.Object
    {
    }
}
