// Stands in for Android.Provider.Settings of Mono.Android: the settings actions the head starts.
namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
