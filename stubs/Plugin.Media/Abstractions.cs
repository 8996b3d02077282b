// Stand-in for Xam.Plugin.Media: Plugin.Media.Abstractions, which the Android head imports.
namespace Plugin.Media.Abstractions
{
    /// <summary>Where a taken or picked photo is kept.</summary>
    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }
}
