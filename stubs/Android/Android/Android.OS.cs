// Stands in for Android.OS of Mono.Android: Bundle (values by key), IBinder, the phone's Android version (11, API 30) and its storage
// folders (the app's folders are under the phone's data folder, AGRIIOT_DATA).
using Xamarin.Essentials;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> m_values = new System.Collections.Generic.Dictionary<string, object>();

        public void PutInt(string key, int value) => m_values[key] = value;

        public void PutDouble(string key, double value) => m_values[key] = value;

        public void PutString(string key, string value) => m_values[key] = value;

        public int GetInt(string key) => m_values.TryGetValue(key, out var v) && v is int i ? i : 0;

        public string GetString(string key) => m_values.TryGetValue(key, out var v) ? v as string : null;
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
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
