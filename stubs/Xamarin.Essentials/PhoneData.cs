// Stands in for the phone's private storage that Xamarin.Essentials (Preferences, SecureStorage) and
// Android's SharedPreferences write to: one JSON file per store, under the folder named by the
// environment variable AGRIIOT_DATA (default: "agriiot-phone" under the user's local app data, or home),
// so that values last from one start of the program to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    internal static class PhoneData
    {
        public static string Folder
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("AGRIIOT_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    var root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(root))
                        root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                    folder = Path.Combine(root, "agriiot-phone");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    /// <summary>A named key/value store kept in Folder/name.json (the name may hold a subfolder).</summary>
    internal sealed class PhoneStore
    {
        static readonly Dictionary<string, PhoneStore> s_open = new Dictionary<string, PhoneStore>();

        readonly string m_path;
        readonly Dictionary<string, JsonElement> m_values;

        PhoneStore(string path)
        {
            m_path = path;
            m_values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                : new Dictionary<string, JsonElement>();
        }

        public static PhoneStore Open(string name)
        {
            var path = Path.Combine(PhoneData.Folder, name + ".json");
            lock (s_open)
            {
                if (!s_open.TryGetValue(path, out var store))
                    s_open[path] = store = new PhoneStore(path);
                return store;
            }
        }

        public bool Contains(string key)
        {
            lock (this) return m_values.ContainsKey(key);
        }

        public T Get<T>(string key, T defaultValue)
        {
            lock (this)
            {
                if (key == null || !m_values.TryGetValue(key, out var value) || value.ValueKind == JsonValueKind.Null)
                    return defaultValue;
                try { return value.Deserialize<T>(); }
                catch (JsonException) { return defaultValue; }
            }
        }

        /// <summary>Applies the changes (a null value removes the key) and writes the file.</summary>
        public void Write(IEnumerable<KeyValuePair<string, object>> changes)
        {
            lock (this)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        m_values.Remove(change.Key);
                    else
                        m_values[change.Key] = JsonSerializer.SerializeToElement(change.Value, change.Value.GetType());
                }
                Directory.CreateDirectory(Path.GetDirectoryName(m_path));
                var temp = m_path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(m_values, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, m_path, true);
            }
        }

        public void Set(string key, object value) => Write(new[] { new KeyValuePair<string, object>(key, value) });
    }
}
