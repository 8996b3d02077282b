// Stands in for Xamarin.Essentials.Platform's Android set-up calls. The real ones take an Activity, a Bundle
// and Permission[]; this assembly does not reference the Android stand-in, so any argument is accepted.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
