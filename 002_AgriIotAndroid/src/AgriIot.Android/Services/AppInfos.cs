/*
 * Provides Android implementations of two shared-code services, and the assembly attributes
 * register both with Xamarin.Forms DependencyService. UserPreferencesDroid keeps string and
 * boolean values in one private SharedPreferences file named MySharedPrefs. It reopens that file
 * on every call, so all of its methods share the same store. AppInfos reads the version, display
 * name and package identifier from Xamarin.Essentials AppInfo, and it opens a URL in whatever app
 * handles it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using AgriIot.Droid;
using Xamarin.Forms.Internals;
using zaldeVia.Services.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(UserPreferencesDroid))]
[assembly: Xamarin.Forms.Dependency(typeof(AgriIot.Droid.AppInfos))]
namespace zaldeVia.Services.Droid
{
    public class UserPreferencesDroid : AgriIot.PlatServe.IUserPreferences
    {
        public UserPreferencesDroid()
        {
        }
        public void SetString(string key, string value)
        {
            ISharedPreferences preferences =
                Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private);
            ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutString(key, value);
            // Commit writes to disk synchronously before returning, so the value is persisted by
            // the time the method ends.
            editor.Commit();
        }

        public void SetBoolean(string key, bool value)
        {
            ISharedPreferences preferences =
                Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private);
            ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        public string GetString(string key)
        {
            ISharedPreferences preferences =
                Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private);
            // An absent key yields an empty string, which looks the same as a stored empty value;
            // Contains tells the two apart.
            return preferences.GetString(key, "");
        }
        public bool GetBoolean(string key)
        {
            ISharedPreferences preferences =
                Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private);
            // An absent key reads as false.
            return preferences.GetBoolean(key, false);
        }

        public void Delete(string key)
        {
            ISharedPreferences preferences =
                Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private);
            // Removing a key that is not present leaves the file unchanged.
            preferences.Edit().Remove(key).Commit();
        }

        public bool Contains(string key)
        {
            ISharedPreferences preferences =
                Android.App.Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private);
            return preferences.Contains(key);
        }
    }
}

namespace AgriIot.Droid
{
    /// <summary>
    /// 应用信息：版本号、应用名、包名，以及跳转下载
    /// </summary>
    public class AppInfos : AgriIot.PlatServe.IAppInfos
    {
        public string AppVersion => AppInfo.VersionString;

        public string AppPackageName => AppInfo.Name;

        /// <summary>
        /// This is the package identifier; VersionManager appends ".fileprovider" to it to form the
        /// FileProvider authority.
        /// </summary>
        public string AppPackageID => AppInfo.PackageName;

        public void AppJumpDownLoad(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            // NewTask is required because the activity is started from the application context
            // rather than from an Activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
