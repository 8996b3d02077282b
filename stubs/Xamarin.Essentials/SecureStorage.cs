// Stands in for Xamarin.Essentials.SecureStorage: values kept in the phone's data folder (PhoneData.cs);
// the stand-in phone has no keystore, so they are not encrypted.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string StoreName = "SecureStorage";

        public static Task<string> GetAsync(string key) => Task.FromResult(PhoneStore.Open(StoreName).Get<string>(key, null));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new System.ArgumentNullException(nameof(value));
            PhoneStore.Open(StoreName).Set(key, value);
            return Task.CompletedTask;
        }
    }
}
