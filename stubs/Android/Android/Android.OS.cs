// Stands in for Android.OS of Mono.Android: Bundle, the phone's Android version (11, API 30) and its storage
// folders (the app's folders are under the phone's data folder, AGRIIOT_DATA).
using Xamarin.Essentials;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        Q = 29,
    }

    public class Build
    {
        public class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)30;
        }
    }

    public class Environment
    {
        public const string MediaMounted = "mounted";

        public static string DirectoryDownloads => "Download";

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File DataDirectory => new Java.IO.File(PhoneData.Folder);
    }
}
