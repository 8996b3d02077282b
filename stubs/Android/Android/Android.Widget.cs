// Stands in for Android.Widget.Toast of Mono.Android: a shown toast's text is kept in Toast.Shown (the last 50)
// for the phone to print.
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        /// <summary>The texts of the last toasts shown, oldest first.</summary>
        public static readonly List<string> Shown = new List<string>();

        readonly string m_text;

        Toast(string text, ToastLength duration)
        {
            m_text = text;
            Duration = duration;
        }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(m_text);
                if (Shown.Count > 50)
                    Shown.RemoveAt(0);
            }
        }
    }
}
