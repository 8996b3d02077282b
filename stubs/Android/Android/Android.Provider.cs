// Stands in for Android.Provider.Settings of Mono.Android: the settings action the head starts.
namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";
    }
}
