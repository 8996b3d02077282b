// Stands in for Android.Views of Mono.Android: View and ViewGroup (the tree of native views, their size and ids),
// LayoutInflater (builds the views of an app layout from its resource XML), the window and the input method.
// ScreenLines() is the stand-in's own: what the phone prints of a native view.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public interface IViewParent
    {
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public IViewParent Parent { get; internal set; }

        public bool Enabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public int ScrollBarSize { get; set; }

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Resources Resources => Context.Resources;

        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();

        public Android.Graphics.Color BackgroundColor { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Calls OnMeasure directly, with no measure cache and no check afterwards. Android
            // throws an IllegalStateException when OnMeasure sets no measured dimension.
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
            // Compares only the size. Android also counts a move of the frame to another left or
            // top as changed.
            bool changed = Width != r - l || Height != b - t;
            Width = r - l;
            Height = b - t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public virtual void Invalidate()
        {
        }

        public void ClearFocus()
        {
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>What the phone prints of this view: one line each.</summary>
        public virtual IEnumerable<string> ScreenLines()
        {
            yield break;
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> m_children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => m_children.Count;

        public View GetChildAt(int index) => m_children[index];

        public virtual void AddView(View child)
        {
            // Silently moves a child that already has a parent. Android throws an
            // IllegalStateException and requires RemoveView on the old parent first.
            if (child.Parent is ViewGroup old)
                old.RemoveView(child);
            m_children.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (m_children.Remove(view))
                view.Parent = null;
        }

        internal override View Find(int id) => base.Find(id) ?? m_children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public override IEnumerable<string> ScreenLines() => m_children.SelectMany(c => c.ScreenLines());

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context m_context;

        LayoutInflater(Context context)
        {
            m_context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>Builds the views of the layout resource (res/layout/NAME.xml of the app) and adds them to root, if given.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var xml = m_context.Resources.GetXml(resource);
            var view = Build(m_context, xml.Root);
            // Returns the inflated view even when root is given. Android returns root in that
            // case.
            root?.AddView(view);
            return view;
        }

        internal static View Build(Context context, System.Xml.Linq.XElement e)
        {
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            View view;
            switch (e.Name.LocalName)
            {
                case "LinearLayout": view = new Android.Widget.LinearLayout(context); break;
                case "RelativeLayout": view = new Android.Widget.RelativeLayout(context); break;
                case "TextView": view = new Android.Widget.TextView(context) { Text = (string)e.Attribute(android + "text") }; break;
                case "ImageView": view = new Android.Widget.ImageView(context); break;
                default: view = e.HasElements ? new ViewGroup(context) : new View(context); break;
            }
            var id = (string)e.Attribute(android + "id");
            if (id != null)
                view.Id = context.Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", context.PackageName);
            if (view is ViewGroup group)
                foreach (var c in e.Elements())
                    group.AddView(Build(context, c));
            return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new ViewGroup(context);
        }

        public View DecorView { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    /// <summary>The soft keyboard: the stand-in phone types from its command lines, so it only keeps whether the keyboard is up.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText { get; private set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            bool was = IsAcceptingText;
            IsAcceptingText = false;
            return was;
        }
    }
}
