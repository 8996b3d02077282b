// Stands in for Xamarin.Essentials.Preferences: values kept in the phone's data folder (PhoneData.cs).
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string StoreName = "Preferences";

        public static string Get(string key, string defaultValue) => PhoneStore.Open(StoreName).Get(key, defaultValue);
    }
}
