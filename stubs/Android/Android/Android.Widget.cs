// Stands in for Android.Widget of Mono.Android: Toast (a shown toast's text is kept in Toast.Shown, the last 50,
// for the phone to print), the layouts and the text and image views that app layouts and renderers use.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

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

        /// <summary>
        /// Only records the text: nothing is displayed and Duration goes unused, whereas Android
        /// shows the toast on screen for the short or long time.
        /// </summary>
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

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public enum BufferType
        {
            Normal = 0,
        }

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Graphics.Color TextColor { get; private set; }

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetTextColor(Android.Graphics.Color color)
        {
            TextColor = color;
        }

        public override IEnumerable<string> ScreenLines()
        {
            if (!string.IsNullOrEmpty(Text))
                yield return "TextView \"" + Text + "\"";
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>The drawable shown (0: none).</summary>
        public int ImageResource { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
        }

        public override IEnumerable<string> ScreenLines()
        {
            if (ImageResource != 0)
                yield return "ImageView @drawable/" + Resources.GetResourceEntryName(ImageResource);
        }
    }
}
