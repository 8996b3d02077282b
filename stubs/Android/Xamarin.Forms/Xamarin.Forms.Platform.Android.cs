// Stands in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity, which hands the app to the Forms
// stand-in (Application.Current) and starts it, and Forms.Init.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            if (application == null)
                throw new System.ArgumentNullException(nameof(application));
            global::Xamarin.Forms.Application.SetCurrentApplication(application);
            application.SendStart();
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The Forms stand-in needs no platform set-up.</summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
        }
    }
}
