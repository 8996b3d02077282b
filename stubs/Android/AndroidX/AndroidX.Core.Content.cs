// Stands in for AndroidX.Core.Content: FileProvider (a content:// URI naming the shared file) and ContextCompat's
// permission check (the stand-in phone has granted every permission), and AndroidX.Core.App.ActivityCompat's
// permission request (answered at once: granted).
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        public static global::Android.Net.Uri GetUriForFile(global::Android.Content.Context context, string authority, Java.IO.File file) =>
            global::Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }

    public class ContextCompat
    {
        public static Permission CheckSelfPermission(global::Android.Content.Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat
    {
        public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}
