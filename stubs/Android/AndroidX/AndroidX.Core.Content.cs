// Stands in for AndroidX.Core.Content.FileProvider: a content:// URI naming the shared file.
namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        public static global::Android.Net.Uri GetUriForFile(global::Android.Content.Context context, string authority, Java.IO.File file) =>
            global::Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}
