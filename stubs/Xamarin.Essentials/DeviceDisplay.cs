// Stands in for Xamarin.Essentials.DeviceDisplay: the stand-in phone's screen never sleeps, so the flag is only kept.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
