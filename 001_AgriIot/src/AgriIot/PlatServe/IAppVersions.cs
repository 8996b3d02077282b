/*
 * Platform service giving the app's version and package identity, and taking a download URL.
 */
namespace AgriIot.PlatServe
{
    public interface IAppInfos
    {
        string AppVersion { get; }
        string AppPackageName { get; }
        string AppPackageID { get; }
        void AppJumpDownLoad(string url);
    }
}
