/*
 * Platform service contract for downloading and installing an application update.
 */
using Xamarin.Forms;

namespace AgriIot.Serve
{
    /// <summary>
    /// 应用版本更新：下载新版本安装包并安装
    /// </summary>
    public interface IVersionManager
    {
        void Update(string apkurl, ContentPage page);

        void StartInstallN();
    }
}
