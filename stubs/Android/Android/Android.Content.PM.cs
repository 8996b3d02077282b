// Stands in for Android.Content.PM of Mono.Android: permission results, the activity's handled configuration
// changes, and the package manager. The stand-in phone grants every permission and lets apps install packages.
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [System.Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public class PackageManager : Java.Lang.Object
    {
        public bool CanRequestPackageInstalls() => true;
    }
}
