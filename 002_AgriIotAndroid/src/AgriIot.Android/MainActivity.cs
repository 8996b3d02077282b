/*
 * Hosts the Xamarin.Forms app on Android and passes runtime-permission results on to shared code.
 * OnCreate initializes Xamarin.Essentials and Forms, publishes the instance through the static
 * Current property, records AMap privacy consent, and only then loads the App.
 * OnRequestPermissionsResult first forwards every result to Essentials and Plugin.Permissions. For
 * its own request codes it then shows a toast on denial and either raises PermissionCallBack or,
 * for code 500, resumes APK installation through IVersionManager.
 */
using System;
using System.Threading.Tasks;
using Com.Amap.Api.Location;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AgriIot;
using AgriIot.Serve;

namespace AgriIot.Droid
{
    [Activity(Icon ="@mipmap/icon", Theme = "@style/MyTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static readonly int PickImageId = 1000;
        /// <summary>
        /// Raised only for request codes 200, 300 and 400, and only when grantResults is non-empty;
        /// code 500 never raises it.
        /// </summary>
        public event EventHandler<PermissionEventArgs> PermissionCallBack;
        public TaskCompletionSource<string> PickImageTaskCompletionSource { set; get; }

        /// <summary>
        /// Set in OnCreate and null before the first activity is created; VersionManager captures
        /// it as its context and uses it to open the unknown-sources settings screen.
        /// </summary>
        public static MainActivity Current { get; private set; }

        public void OnPersissionCallBack(PermissionEventArgs e)
        {
            this.PermissionCallBack?.Invoke(this, e);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);     
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Current = this;


            //设定是否展示高德地图地图隐私合规弹窗
            AMapLocationClient.UpdatePrivacyShow(this.ApplicationContext, true, true);
            AMapLocationClient.UpdatePrivacyAgree(this.ApplicationContext, true);//设定是否已获得用户同意高德地图隐私合规弹窗
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding to Essentials and Plugin.Permissions lets their awaited permission
            // requests complete; the codes handled below belong to separate requests made with
            // explicit numbers.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == 200) //定位请求授权
            {
                //获取可操作的权限个数【只记录响应权限】
                bool b = false;
                // Only the first result is checked, so a request for several permissions reports
                // granted whenever the first one was. An empty array, as when the request is
                // cancelled, produces no toast and no event.
                if (grantResults != null && grantResults.Length > 0)
                {
                    //判断权限是否是允许状态 
                    if (grantResults[0] == Permission.Granted)
                    {
                        b = true;
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, "您申请位置权限被拒绝！", Android.Widget.ToastLength.Short).Show();
                    }
                    this.OnPersissionCallBack(new PermissionEventArgs(requestCode, b));
                }
            }
            else if (requestCode == 300 || requestCode == 400) //文件读写权限请求
            {
                //获取可操作的权限个数【只记录响应权限】
                bool b = false;
                if (grantResults != null && grantResults.Length > 0)
                {
                    //判断权限是否是允许状态 
                    if (grantResults[0] == Permission.Granted)
                    {
                        b = true;
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, "您申请的文件读写权限被拒绝！", Android.Widget.ToastLength.Short).Show();
                    }
                    this.OnPersissionCallBack(new PermissionEventArgs(requestCode, b));
                }
            }else if (requestCode == 500)
            {
                //获取可操作的权限个数【只记录响应权限】
                if (grantResults != null && grantResults.Length > 0)
                {
                    //判断权限是否是允许状态 
                    if (grantResults[0] == Permission.Granted)
                    {                        
                        // A grant here resumes installing the downloaded package through the
                        // IVersionManager registered with DependencyService; 500 is also the
                        // request code StartInstallO passes when it opens the unknown-sources
                        // settings.
                        Xamarin.Forms.DependencyService.Get<IVersionManager>().StartInstallN();
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, "您申请的打开未知来源权限被拒绝！", Android.Widget.ToastLength.Short).Show();
                    }
                    
                }
            }


        }

  
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Carries the request code and whether the first requested permission was granted.
    /// </summary>
    public class PermissionEventArgs : EventArgs
    {
        public int RequestCode { set; get; }
        public bool B_Permisson { get; set; }

        public PermissionEventArgs(int code, bool bPer)
        {
            this.RequestCode = code;
            this.B_Permisson = bPer;
        }
    }

}
