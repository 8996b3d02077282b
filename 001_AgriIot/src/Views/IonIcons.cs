namespace AgriIot.Views
{
    /// <summary>
    /// Ionicons 字体图标
    /// </summary>
    public static class IonIcons
    {
        /// <summary>
        /// 圆形关闭
        /// </summary>
        public const string Close_Circled = "\uf128";
    }
}
