// Stands in for Xamarin.Essentials.AppInfo: the version of the running app (the assembly of Application.Current).
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static System.Reflection.AssemblyName AppAssembly
            => (Xamarin.Forms.Application.Current != null ? Xamarin.Forms.Application.Current.GetType().Assembly : typeof(AppInfo).Assembly).GetName();

        /// <summary>The app's package id, made from its assembly name as the build would.</summary>
        public static string PackageName => "com." + AppAssembly.Name.ToLowerInvariant();

        /// <summary>The app's label.</summary>
        public static string Name => AppAssembly.Name;

        public static string VersionString
        {
            get
            {
                var app = Xamarin.Forms.Application.Current;
                var version = (app != null ? app.GetType().Assembly : typeof(AppInfo).Assembly).GetName().Version;
                return version.ToString(3);
            }
        }
    }
}
