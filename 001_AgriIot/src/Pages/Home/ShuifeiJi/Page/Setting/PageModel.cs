namespace AgriIot.Pages.Home.ShuifeiJi.Page.Setting
{
    /// <summary>
    /// Status starts false and Name starts null until assigned.
    /// </summary>
    public class PageModel
    {
        /// <summary>
        /// 打印目录使能
        /// </summary>
        public bool Status { set; get; }

        /// <summary>
        /// 目录名称
        /// </summary>
        public string Name { set; get; }
    }
}
