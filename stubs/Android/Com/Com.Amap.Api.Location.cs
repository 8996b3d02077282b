// Stands in for Com.Amap.Api.Location of the AMap (高德) location SDK: the privacy consent calls, and the location
// client, which reports the stand-in phone's position (AGRIIOT_LOCATION "lat,lng", default 34.7605,113.6505) to its
// listener on the UI thread once started, then every interval until stopped.
using System;
using System.Globalization;
using Android.Content;

namespace Com.Amap.Api.Location
{
    public interface IAMapLocationListener
    {
        void OnLocationChanged(AMapLocation p0);
    }

    public class AMapLocation : Java.Lang.Object
    {
        public int ErrorCode { get; internal set; }

        public string ErrorInfo { get; internal set; } = "success";

        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        public string Address { get; internal set; } = "";
    }

    public class AMapLocationClientOption : Java.Lang.Object
    {
        public enum AMapLocationMode
        {
            Battery_Saving = 0,
            Device_Sensors = 1,
            HightAccuracy = 2,
        }

        public AMapLocationMode LocationMode { get; private set; }

        public long Interval { get; private set; } = 2000;

        public bool NeedAddress { get; private set; } = true;

        public AMapLocationClientOption SetLocationMode(AMapLocationMode mode)
        {
            LocationMode = mode;
            return this;
        }

        public AMapLocationClientOption SetInterval(long interval)
        {
            Interval = interval;
            return this;
        }

        public AMapLocationClientOption SetNeedAddress(bool need)
        {
            NeedAddress = need;
            return this;
        }
    }

    public class AMapLocationClient : Java.Lang.Object
    {
        static bool s_privacyShown, s_privacyContained, s_privacyAgreed;
        IAMapLocationListener m_listener;
        AMapLocationClientOption m_option = new AMapLocationClientOption();
        int m_run;

        public AMapLocationClient(Context context)
        {
        }

        public static void UpdatePrivacyShow(Context context, bool isContains, bool isShow)
        {
            s_privacyContained = isContains;
            s_privacyShown = isShow;
        }

        public static void UpdatePrivacyAgree(Context context, bool isAgree)
        {
            s_privacyAgreed = isAgree;
        }

        public void SetLocationListener(IAMapLocationListener listener)
        {
            m_listener = listener;
        }

        public void UnRegisterLocationListener(IAMapLocationListener listener)
        {
            if (m_listener == listener)
                m_listener = null;
        }

        public void SetLocationOption(AMapLocationClientOption option)
        {
            m_option = option;
        }

        public void StartLocation()
        {
            int run = ++m_run;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Report(run));
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(Math.Max(1000, m_option.Interval)), () =>
            {
                if (run != m_run) return false;
                Report(run);
                return true;
            });
        }

        public void StopLocation()
        {
            m_run++;
        }

        public void OnDestroy()
        {
            StopLocation();
            m_listener = null;
        }

        void Report(int run)
        {
            if (run != m_run || m_listener == null) return;
            var location = new AMapLocation();
            if (!s_privacyAgreed)
            {
                location.ErrorCode = 555570;
                location.ErrorInfo = "privacy not agreed";
            }
            else
            {
                // LocationMode is ignored and Address is never filled, whereas the AMap SDK looks
                // up an address when NeedAddress is set.
                var text = Environment.GetEnvironmentVariable("AGRIIOT_LOCATION") ?? "34.7605,113.6505";
                var parts = text.Split(',');
                location.Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
                location.Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            m_listener.OnLocationChanged(location);
        }
    }
}
