/*
 * Reports whether the app may install a downloaded update APK. Below Android 8.0, or once the
 * package may request installs, it returns true. Otherwise it opens the system's unknown-sources
 * setting for this package and returns false, so the caller must wait for the user's answer.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AgriIot.Droid;
using AgriIot.PlatServe;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PermissionDroid))]
namespace AgriIot.Droid
{
    /// <summary>
    /// 安卓权限：8.0 起安装未知来源应用需用户允许，申请结果在 MainActivity 的请求码 500 处理
    /// </summary>
    public class PermissionDroid : IPermission
    {
        public bool CheckUpdateApkInstallPerssion(ContentPage page)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O || MainActivity.Current.PackageManager.CanRequestPackageInstalls())
                return true;
            Android.Net.Uri packageURI = Android.Net.Uri.Parse("package:" + DependencyService.Get<IAppInfos>().AppPackageID);
            Intent intent = new Intent(Android.Provider.Settings.ActionManageUnknownAppSources, packageURI);
            MainActivity.Current.StartActivityForResult(intent, 500);
            return false;
        }
    }
}
