/*
 * Hides the Android soft keyboard for shared Forms code through DependencyService. It asks the
 * input method manager to close the keyboard for the current activity's window, then clears focus.
 * It does nothing when the service or MainActivity.Current is missing.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using AgriIot.Droid;
using AgriIot.Serve;

[assembly: Xamarin.Forms.Dependency(typeof(KeyboardHelper))]
namespace AgriIot.Droid
{
    /// <summary>
    /// 软键盘的Android实现
    /// </summary>
    public class KeyboardHelper : IKeyboardHelper
    {
        //隐藏键盘
        public void HideKeyboard()
        {
            var inputMethodManager = Application.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null && MainActivity.Current != null)
            {
                var decorView = MainActivity.Current.Window.DecorView;
                inputMethodManager.HideSoftInputFromWindow(decorView.WindowToken, HideSoftInputFlags.None);
                decorView.ClearFocus();
            }
        }
    }
}
