// Stand-in for Xam.Plugin.Media: Plugin.Media.CrossMedia, the phone's camera and photo album.
// The phone stand-in's camera "takes" a small picture file (or the one the phone was given), its album holds one.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new PhoneMedia();
    }

    /// <summary>The phone's camera and album.</summary>
    public sealed class PhoneMedia : IMedia
    {
        // a 1x1 grey PNG: what the stand-in camera sees
        static readonly byte[] s_picture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNoAAAAggCBd81ytgAAAABJRU5ErkJggg==");

        /// <summary>A picture file the next photo is taken from or picked (null: a small grey picture).</summary>
        public string NextPicture { get; set; }

        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            => Task.FromResult(Store(options?.Directory ?? "", options?.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg"));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            => Task.FromResult(Store("Album", "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg"));

        MediaFile Store(string directory, string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "phone-pictures", directory);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            if (NextPicture != null) File.Copy(NextPicture, path, true);
            else File.WriteAllBytes(path, s_picture);
            return new MediaFile(path);
        }
    }
}
