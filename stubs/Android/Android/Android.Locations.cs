// Stands in for Android.Locations.LocationManager and Android.Manifest.Permission of Mono.Android: the stand-in
// phone's GPS is always on; the location permissions by name.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider) => true;
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}
