// Stands in for Com.Amap.Api.Location.AMapLocationClient of the AMap (高德) location SDK: the privacy consent calls.
using Android.Content;

namespace Com.Amap.Api.Location
{
    public class AMapLocationClient : Java.Lang.Object
    {
        static bool s_privacyShown, s_privacyContained, s_privacyAgreed;

        public static void UpdatePrivacyShow(Context context, bool isContains, bool isShow)
        {
            s_privacyContained = isContains;
            s_privacyShown = isShow;
        }

        public static void UpdatePrivacyAgree(Context context, bool isAgree)
        {
            s_privacyAgreed = isAgree;
        }
    }
}
