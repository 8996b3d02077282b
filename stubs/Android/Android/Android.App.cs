// Stands in for Android.App of Mono.Android: Activity (created by the phone stand-in, which calls
// PerformCreate in place of Android's lifecycle), the process's Application and its Context, the
// [Activity] attribute, and DownloadManager's broadcast name.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class ActivityAttribute : System.Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public string Icon { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }
    }

    public class Activity : Context
    {
        global::Android.Views.Window m_window;

        public global::Android.Views.Window Window => m_window ?? (m_window = new global::Android.Views.Window(this));

        /// <summary>Runs OnCreate, as Android does when it starts the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            StartActivity(intent);
        }
    }

    public class Application : Context
    {
        static readonly Application s_current = new Application();

        /// <summary>The context of the app's process.</summary>
        public static Context Context => s_current;
    }

    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
    }
}
