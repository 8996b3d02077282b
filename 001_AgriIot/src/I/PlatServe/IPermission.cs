using Xamarin.Forms;

namespace AgriIot.PlatServe
{
    /// <summary>
    /// 平台权限：安装未知来源应用等
    /// </summary>
    public interface IPermission
    {
        /// <summary>
        /// 检查是否允许安装更新包；未允许时向用户申请，返回false
        /// </summary>
        bool CheckUpdateApkInstallPerssion(ContentPage page);
    }
}
