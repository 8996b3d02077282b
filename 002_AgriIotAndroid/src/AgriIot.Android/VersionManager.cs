/*
 * Downloads a new APK and launches the system installer for it, and it is registered as
 * IVersionManager with DependencyService. Update sets the CrossDownloadManager naming callback,
 * which also stores the target path in apkPath. It then reports progress to an AboutUsPage through
 * MessagingCenter and calls InstallApk once the download's Status becomes COMPLETED. InstallApk
 * picks an install route by API level, and every route reads apkPath and the static m_context.
 * When unknown-source installs are not allowed, StartInstallO opens settings with request code
 * 500, and MainActivity calls StartInstallN after that is granted.
 */
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System;
using Plugin.Badge.Droid;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Essentials;
using AgriIot.Serve;
using AgriIot.PlatServe;
using AgriIot.Pages.System;

[assembly: Xamarin.Forms.Dependency(typeof(AgriIot.Droid.VersionManager))]

namespace AgriIot.Droid
{
    public class VersionManager : BroadcastReceiver, IVersionManager
    {
        /// <summary>
        /// This is empty until Update's naming callback runs, and every install method builds its
        /// file from it.
        /// </summary>
        private string apkPath = "";
        private string DownLoadPath = "/download/";
        /// <summary>
        /// It is captured once when the type is initialized, so MainActivity.OnCreate must already
        /// have set Current by then.
        /// </summary>
        static Context m_context = MainActivity.Current;
        public override void OnReceive(Context context, Intent intent)
        {
            // Only the DownloadManager completion broadcast triggers an install; any other action
            // is ignored.
            if (intent.Action.Equals(Android.App.DownloadManager.ActionDownloadComplete))
            {
                InstallApk(apkPath);
            }
        }
        //下载新版本
        public void Update(string apkurl, ContentPage page)
        {

            var downLoadList = CrossDownloadManager.Current;
            // The download plugin calls this to get the destination path; besides building that
            // path, the callback records it in apkPath for the later install.
            downLoadList.PathNameForDownloadedFile = (file) =>
            {
                //指定文件名（带有时间戳）
                var fileName = String.Format("{0}_{1:yyyyMMddHHmmss}.apk", DependencyService.Get<IAppInfos>().AppPackageName, DateTime.Now);
                //指定其他Download
                var filePath =GetFolderLocation()+DownLoadPath;
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                var newFilePath = Path.Combine(filePath, fileName);
                //Android8.0以上app内部无法直接安装apk,需要使用FileProvider对外界申请共享文件访问  这里无需额外申请SD卡读写权限
                var saveLocation = Android.OS.Environment.DirectoryDownloads;
                // The path returned to the plugin is this folder plus the file name, not the
                // filePath directory created above.
                var targetDir = m_context.GetExternalFilesDir(saveLocation).AbsolutePath;
                apkPath = Path.Combine(targetDir, fileName);
                var existingFile = new Java.IO.File(apkPath);
                if (existingFile.Exists())
                {
                    existingFile.Delete();
                }
                return apkPath;
            };

            var downloadFile = downLoadList.CreateDownloadFile(apkurl);
            downloadFile.PropertyChanged += (sender, e) =>
            {
                IDownloadFile file = sender as IDownloadFile;
                // A positive expected size lets progress be reported, a negative one is logged as
                // a missing package on the server, and zero reports nothing.
                if (file.TotalBytesExpected > 0f)
                {
                    double perc = file.TotalBytesWritten / file.TotalBytesExpected;
                    var appUpDate = page as AboutUsPage;
                    if (appUpDate != null)
                    {
                        // Progress is sent only when the caller passed an AboutUsPage; any other
                        // page gets no updates, though installation still follows.
                        MessagingCenter.Send<AboutUsPage, double>(appUpDate, "AppUpdate", perc);
                    }
                }
                else
                if (file.TotalBytesExpected < 0)
                {
                    System.Console.WriteLine("/服务器不存在安装包");
                }
                var done = file.Status == DownloadFileStatus.COMPLETED;
                // This handler fires on every property change, so the change must be to Status;
                // otherwise byte-count updates after completion would each launch the installer.
                if (e.PropertyName == "Status" && done)
                {
                    //完成之后的流程走向
                    InstallApk(apkPath);
                }
            };
            downLoadList.Start(downloadFile);
        }

        //安装apk
        private void InstallApk(string apkPath)
        {
            // Example: API 30 takes this branch, and API 29 (Q) is not greater than Q, so it falls
            // to the 8.0 branch. API 25 uses the 7.0 branch, and API 23 installs from a file URI.
            if ((int)Build.VERSION.SdkInt > (int)BuildVersionCodes.Q)//Android 10.0以上
            {
                this.StartInstallN();
            }
            else if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)//Android 8.0-9.0
            {
                this.StartInstallO();

            }
            else if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)//Android 7.0
            {
                this.StartInstallN();

            }
            else//Android 7.0以下
            {
                this.StartInstallNormal();
            }
        }


        //Android 8.0
        private void StartInstallO()
        {

            // From 8.0 on, the user must allow this app as an unknown source before it can install
            // another APK; without that, the settings screen for this package is opened instead.
            if (m_context.PackageManager.CanRequestPackageInstalls())
            {
                this.StartInstallN();
            }
            else
            {
                //注意这个是8.0新API
                Android.Net.Uri packageURI = Android.Net.Uri.Parse("package:" + DependencyService.Get<IAppInfos>().AppPackageID);
                Intent intent = new Intent(Android.Provider.Settings.ActionManageUnknownAppSources, packageURI);
                intent.AddFlags(ActivityFlags.NewTask);
                ((Activity)MainActivity.Current).StartActivityForResult(intent, 500);
            }
        }

        public void StartInstallN()
        {
            Intent install = new Intent(Intent.ActionView);
            install.SetFlags(ActivityFlags.NewTask);
            install.AddFlags(ActivityFlags.GrantReadUriPermission); //添加这一句表示对目标应用临时授权该Uri所代表的文件
            install.AddCategory(Intent.CategoryDefault);
            string type = "application/vnd.android.package-archive";
            // The authority must match a FileProvider declared in the manifest, or GetUriForFile
            // throws; the content URI lets the installer read a file kept in app-private storage.
            install.SetDataAndType(FileProvider.GetUriForFile(m_context, DependencyService.Get<IAppInfos>().AppPackageID + ".fileprovider", new Java.IO.File(apkPath)), type);
            m_context.StartActivity(install);

        }

        //Android 7.0以下 安装
        private void StartInstallNormal()
        {
            //核心是下面几句代码
            Intent install = new Intent(Intent.ActionView);
            install.AddFlags(ActivityFlags.NewTask);
            string type = "application/vnd.android.package-archive";
            // A raw file URI is used only below 7.0, because from API 24 passing one to another
            // app raises FileUriExposedException.
            install.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(apkPath)), type);
            m_context.StartActivity(install);
        }


        /// <summary>
        /// 应用专用外部存储目录，不可用时为内部数据目录
        /// </summary>
        /// <returns></returns>
        public string GetFolderLocation()
        {
            var state = Android.OS.Environment.ExternalStorageState;
            if (state.Equals(Android.OS.Environment.MediaMounted))  // we can read and write the media
            {
                // GetExternalFilesDir(null) is the root of the app's external files area; Update
                // appends "/download/" to this path.
                Java.IO.File dir = new Java.IO.File(m_context.GetExternalFilesDir(null).AbsolutePath);

                return dir.AbsolutePath;
            }
            else
            {
                Java.IO.File dir = Android.OS.Environment.DataDirectory;  // Internal Storage 

                return dir.Path;  // /data 
            }
        }
    }
}
