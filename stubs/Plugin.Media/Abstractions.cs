// Stand-in for Xam.Plugin.Media: Plugin.Media.Abstractions (the media file and the options of taking or picking a photo).
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>Where a taken or picked photo is kept.</summary>
    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }

    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}
