/*
 * Supplies location fixes for the add-land page through the AMap location client, and is
 * registered as the Xamarin.Forms dependency for ILocation. RequestPerssion stores the page and
 * checks that the GPS provider is on and that coarse and fine location permissions are held. If
 * they are, it starts the client; if not, it either asks for permissions with request code 200 or
 * opens the location settings screen. When permission is granted later, the MainActivity
 * permission callback starts the client. Each successful fix with a non-zero coordinate is sent
 * through MessagingCenter as "location_return", with the stored page as sender. StopLocation tears
 * the client and option down, so the next start builds new ones.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Widget;
using AgriIot.Pages.Device;
using AgriIot.Pages.Map;
using AgriIot.Services;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Com.Amap.Api.Location;
using Xamarin.Forms;

[assembly: Dependency(typeof(AgriIot.Droid.Renderer.AMapLocationRenderer))]
namespace AgriIot.Droid.Renderer
{
    public class AMapLocationRenderer : Java.Lang.Object, ILocation, IAMapLocationListener
    {
        /// <summary>
        /// Set to true once a permission request has been sent; StopLocation detaches the
        /// permission callback only when this is true.
        /// </summary>
        private bool m_handlePersssion;
        private AMapLocationClient m_locationClient = null;
        private AMapLocationClientOption m_clientOption = null;
        AddLandPage m_page;

        /// <summary>
        /// Returns true only when GPS is on and both permissions are already granted. Otherwise it
        /// returns false and either requests permissions (the answer arrives later in
        /// Current_PermissionCallBack) or sends the user to the system location settings.
        /// </summary>
        private bool CheckServerAndPermission()
        {
            bool flag = false;
            if (IsOpenLocService())
            {
                // The handler is subscribed before any request is made, so that the asynchronous
                // permission result reaches this instance.
                MainActivity.Current.PermissionCallBack += Current_PermissionCallBack;
                var permissionList = new[]{Android.Manifest.Permission.AccessCoarseLocation,
                                                Android.Manifest.Permission.AccessFineLocation};
                if (ContextCompat.CheckSelfPermission(MainActivity.Current, Android.Manifest.Permission.AccessCoarseLocation) != (int)Permission.Granted
                    || ContextCompat.CheckSelfPermission(MainActivity.Current, Android.Manifest.Permission.AccessFineLocation) != (int)Permission.Granted)
                {
                    m_handlePersssion = true;

                    // Request code 200 is the value Current_PermissionCallBack checks before it
                    // starts location.
                    ActivityCompat.RequestPermissions(MainActivity.Current,
                                        permissionList,
                                        200);
                }
                else
                {
                    flag = true;
                }
            }
            else
            {
                // GPS is off: a short toast is shown and the system location-source settings
                // screen is opened; no location is started.
                Toast.MakeText(MainActivity.Current, "系统检测到未开启GPS定位服务,请开启", ToastLength.Short).Show();
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                // NewTask is required because the activity is started from the application
                // context, not from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            return flag;
        }

        /**
       * 检查现在是否有定位权限
       */
        public bool CheckPerssion()
        {
            bool flag = false;
            MainActivity.Current.PermissionCallBack += Current_PermissionCallBack;
            // Only the coarse permission decides the result here, while the request still asks for
            // both coarse and fine.
            if (ContextCompat.CheckSelfPermission(MainActivity.Current, Android.Manifest.Permission.AccessCoarseLocation) != (int)Permission.Granted)
            {
                m_handlePersssion = true;

                ActivityCompat.RequestPermissions(MainActivity.Current,
                                    new[]{Android.Manifest.Permission.AccessCoarseLocation,
                                                Android.Manifest.Permission.AccessFineLocation},
                                    200);
            }
            else
            {
                flag = true;
            }
            return flag;
        }

        //获取GPS是否可用
        public static bool IsOpenLocService()
        {
            // Returns true only when MainActivity.Current exists, a LocationManager is available
            // and the GPS provider is enabled; a device with only network location counts as off.
            bool gps = false;
            if (MainActivity.Current != null)
            {
                var locationManager = MainActivity.Current.GetSystemService(Context.LocationService) as LocationManager;
                if (locationManager != null)
                {
                    gps = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                }
                if (gps == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The page must be stored before any fix arrives, because OnLocationChanged uses it as the
        /// MessagingCenter sender.
        /// </summary>
        public void RequestPerssion(AddLandPage page)
        {
            m_page = page;
            if (!CheckServerAndPermission())
            {
                return;
            }
            StartLocation();
        }

        //开始定位
        private void StartLocation()
        {
            // The option and the client are built lazily and reused until StopLocation clears
            // them: high accuracy, a 5000 ms interval, and address lookup so that p0.Address is
            // filled.
            if (m_clientOption == null)
            {
                m_clientOption = new AMapLocationClientOption();
                m_clientOption.SetLocationMode(AMapLocationClientOption.AMapLocationMode.HightAccuracy);
                m_clientOption.SetInterval(5000);
                m_clientOption.SetNeedAddress(true);
            }
            if (m_locationClient == null)
            {
                m_locationClient = new AMapLocationClient(MainActivity.Current);
                m_locationClient.SetLocationListener(this);
                m_locationClient.SetLocationOption(m_clientOption);
            }

            // Stop before start, so that a repeated call restarts a client that is already
            // running.
            m_locationClient.StopLocation();
            m_locationClient.StartLocation();
        }

        public void StopLocation()
        {
            // Unsubscribes only if a permission request was ever issued; the subscription made in
            // CheckServerAndPermission when permissions were already granted is not removed here.
            if (m_handlePersssion)
            {
                MainActivity.Current.PermissionCallBack -= Current_PermissionCallBack;
            }
            // Unregistering and destroying the client, then nulling both fields, makes the next
            // StartLocation build a fresh client with the option.
            if (m_locationClient != null)
            {
                m_locationClient.StopLocation();
                m_locationClient.UnRegisterLocationListener(this);
                m_locationClient.OnDestroy();
                m_locationClient = null;
            }
            if (m_clientOption != null)
            {
                m_clientOption = null;
            }

        }

        private void Current_PermissionCallBack(object sender, PermissionEventArgs e)
        {
            // Location starts only for request code 200 with a granted result; a denial, or any
            // other request code, shows a short toast.
            if (e.RequestCode == 200 && e.B_Permisson)
            {
                StartLocation();
            }
            else
            {
                Toast.MakeText(MainActivity.Current, "定位权限被拒绝", ToastLength.Short).Show();
            }
        }

        public void OnLocationChanged(AMapLocation p0)
        {
            if (p0 != null)
            {
                // An ErrorCode of 0 means success. A fix at exactly (0, 0) is dropped, while (0,
                // 120) passes because one coordinate is non-zero.
                if (p0.ErrorCode == 0)
                {
                    if (p0.Latitude != 0 || p0.Longitude != 0)
                    {
                        MessagingCenter.Send<AddLandPage, Maplist>(m_page, "location_return", new Maplist { Lat = p0.Latitude, Lng = p0.Longitude, Address = p0.Address });
                    }
                }
                else
                {
                    // Failures are shown as a toast that contains the error code and the error
                    // info.
                    Toast.MakeText(MainActivity.Current, "定位失败" + p0.ErrorCode + ", errInfo:" + p0.ErrorInfo, ToastLength.Short).Show();
                }
            }
        }
    }
}
