/*
 * Platform key-value store for user preferences, holding strings and booleans that can be deleted
 * by key.
 */
namespace AgriIot.PlatServe
{  
    public interface IUserPreferences
    {
        void SetString(string key, string value);
        void SetBoolean(string key, bool value);
        string GetString(string key);
        bool GetBoolean(string key);
        void Delete(string key);
    }
}
