// Stand-in for Xamarin.Forms: layouts (StackLayout, Grid, AbsoluteLayout, ScrollView, ContentView, Frame, FlexLayout) and BindableLayout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms layouts with bindable properties and child lists, but no children are
    /// ever measured or positioned, and BindableLayout rebuilds a layout's whole child list from
    /// its items whenever the source, template or collection changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Names the XAML attribute that gives a constructor parameter.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public interface ILayoutController { }

    public abstract class Layout : View, ILayoutController
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public bool IsClippedToBounds { get { return (bool)GetValue(IsClippedToBoundsProperty); } set { SetValue(IsClippedToBoundsProperty, value); } }
        public bool CascadeInputTransparent { get; set; } = true;
        public event EventHandler LayoutChanged;
        /// <summary>
        /// RaiseChild and LowerChild do nothing in this stub, while Xamarin.Forms moves the child
        /// to the top or bottom of the drawing order.
        /// </summary>
        public void RaiseChild(View view) { }
        public void LowerChild(View view) { }
        /// <summary>
        /// Only raises LayoutChanged here; Xamarin.Forms first lays the children out again.
        /// </summary>
        protected void UpdateChildrenLayout() { LayoutChanged?.Invoke(this, EventArgs.Empty); }
        /// <summary>
        /// Empty and virtual in this stub, and no layout here overrides it, so children are never
        /// positioned; in Xamarin.Forms it is abstract and each layout places its children.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void InvalidateLayout() { }
        protected static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region) => child.Layout(region);
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        public IList<T> Children { get; }
        protected Layout()
        {
            Children = new AttachingList<T>(c => { InsertLogical(Children.IndexOf(c), c); OnAdded(c); }, c => { RemoveLogical(c); OnRemoved(c); });
        }
        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);
        public StackOrientation Orientation { get { return (StackOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double Spacing { get { return (double)GetValue(SpacingProperty); } set { SetValue(SpacingProperty, value); } }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public RowDefinition() { }
        public RowDefinition(GridLength height) { Height = height; }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) { Width = width; }
    }

    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);

        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get { return (double)GetValue(RowSpacingProperty); } set { SetValue(RowSpacingProperty, value); } }
        public double ColumnSpacing { get { return (double)GetValue(ColumnSpacingProperty); } set { SetValue(ColumnSpacingProperty, value); } }
        public new IGridList<View> Children { get; }

        public Grid() { Children = new GridList(this); }

        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject b, int v) => b.SetValue(RowProperty, v);
        public static void SetColumn(BindableObject b, int v) => b.SetValue(ColumnProperty, v);
        public static void SetRowSpan(BindableObject b, int v) => b.SetValue(RowSpanProperty, v);
        public static void SetColumnSpan(BindableObject b, int v) => b.SetValue(ColumnSpanProperty, v);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
            void AddHorizontal(View view);
            void AddHorizontal(IEnumerable<View> views);
            void AddVertical(View view);
            void AddVertical(IEnumerable<View> views);
        }

        sealed class GridList : IGridList<View>
        {
            readonly Grid m_grid;
            IList<View> Inner => ((Layout<View>)m_grid).Children;
            public GridList(Grid g) { m_grid = g; }
            public View this[int index] { get { return Inner[index]; } set { Inner[index] = value; } }
            public int Count => Inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => Inner.Add(item);
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); Inner.Add(view); }
            public void Add(View view, int left, int right, int top, int bottom)
            {
                // Spans are clamped to at least 1 here, so right <= left or bottom <= top still
                // adds the view; Xamarin.Forms throws ArgumentOutOfRangeException for those cases
                // and for a negative left or top.
                SetColumn(view, left); SetRow(view, top); SetColumnSpan(view, Math.Max(1, right - left)); SetRowSpan(view, Math.Max(1, bottom - top)); Inner.Add(view);
            }
            /// <summary>
            /// Ignores spans here: after a child at column 0 with ColumnSpan 3, the next one goes
            /// to column 1. Xamarin.Forms counts ColumnSpan and would put it at column 3, stretched
            /// over every used row.
            /// </summary>
            public void AddHorizontal(View view) { int c = 0; foreach (var v in Inner) c = Math.Max(c, GetColumn(v) + 1); Add(view, c, 0); }
            public void AddHorizontal(IEnumerable<View> views) { foreach (var v in views) AddHorizontal(v); }
            public void AddVertical(View view) { int r = 0; foreach (var v in Inner) r = Math.Max(r, GetRow(v) + 1); Add(view, 0, r); }
            public void AddVertical(IEnumerable<View> views) { foreach (var v in views) AddVertical(v); }
            public void Clear() => Inner.Clear();
            public bool Contains(View item) => Inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => Inner.GetEnumerator();
            public int IndexOf(View item) => Inner.IndexOf(item);
            public void Insert(int index, View item) => Inner.Insert(index, item);
            public bool Remove(View item) => Inner.Remove(item);
            public void RemoveAt(int index) => Inner.RemoveAt(index);
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static double AutoSize => -1;
        public static Rectangle GetLayoutBounds(BindableObject b) => (Rectangle)b.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject b) => (AbsoluteLayoutFlags)b.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject b, Rectangle r) => b.SetValue(LayoutBoundsProperty, r);
        public static void SetLayoutFlags(BindableObject b, AbsoluteLayoutFlags f) => b.SetValue(LayoutFlagsProperty, f);
        public new IAbsoluteList<View> Children { get; }
        public AbsoluteLayout() { Children = new AbsoluteList(this); }

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
            void Add(View view, Point position);
        }

        sealed class AbsoluteList : IAbsoluteList<View>
        {
            readonly AbsoluteLayout m_layout;
            IList<View> Inner => ((Layout<View>)m_layout).Children;
            public AbsoluteList(AbsoluteLayout l) { m_layout = l; }
            public void Add(View v) => Inner.Add(v);
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None) { SetLayoutBounds(view, bounds); SetLayoutFlags(view, flags); Inner.Add(view); }
            public void Add(View view, Point position) { SetLayoutBounds(view, new Rectangle(position.X, position.Y, -1, -1)); Inner.Add(view); }
            public int Count => Inner.Count;
            public bool IsReadOnly => false;
            public View this[int i] { get { return Inner[i]; } set { Inner[i] = value; } }
            public void Clear() => Inner.Clear();
            public bool Contains(View item) => Inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);
            public int IndexOf(View item) => Inner.IndexOf(item);
            public void Insert(int index, View item) => Inner.Insert(index, item);
            public bool Remove(View v) => Inner.Remove(v);
            public void RemoveAt(int index) => Inner.RemoveAt(index);
            public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => Inner.GetEnumerator();
        }
    }

    public class RelativeLayout : Layout<View> { }

    public class FlexLayout : Layout<View>
    {
        /// <summary>
        /// These are plain properties in this stub, so they take no bindings or styles, unlike the
        /// bindable properties of Xamarin.Forms.
        /// </summary>
        public FlexDirection Direction { get; set; }
        public FlexWrap Wrap { get; set; }
        public FlexJustify JustifyContent { get; set; }
        public FlexAlignItems AlignItems { get; set; }
        public FlexAlignContent AlignContent { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { var cv = (ContentView)b; if (o is View ov) cv.RemoveLogical(ov); if (n is View nv) cv.AddLogical(nv); });
        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public ControlTemplate ControlTemplate { get; set; }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public Color BorderColor { get { return (Color)GetValue(BorderColorProperty); } set { SetValue(BorderColorProperty, value); } }
        public bool HasShadow { get { return (bool)GetValue(HasShadowProperty); } set { SetValue(HasShadowProperty, value); } }
        public float CornerRadius { get { return (float)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Color OutlineColor { get { return BorderColor; } set { BorderColor = value; } }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { var cv = (ScrollView)b; if (o is View ov) cv.RemoveLogical(ov); if (n is View nv) cv.AddLogical(nv); });
        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public ScrollOrientation Orientation { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }
        public event EventHandler<ScrolledEventArgs> Scrolled;
        /// <summary>
        /// Sets the offsets and raises Scrolled at once, returning a completed task; in
        /// Xamarin.Forms the platform scrolls, and the task ends when scrolling finishes.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) { ScrollX = x; ScrollY = y; Scrolled?.Invoke(this, new ScrolledEventArgs(x, y)); return Task.CompletedTask; }
        /// <summary>
        /// Does nothing here, unlike Xamarin.Forms, which scrolls the element into view.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    public class ControlTemplate : DataTemplate
    {
        public ControlTemplate(Type t) : base(t) { }
        public ControlTemplate(Func<object> f) : base(f) { }
    }

    /// <summary>Fills a layout's children from ItemsSource with ItemTemplate.</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, null, null));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, null, null));
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(BindableLayout), null);
        static readonly BindableProperty HandlerProperty = BindableProperty.CreateAttached("Handler", typeof(NotifyCollectionChangedEventHandler), typeof(BindableLayout), null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable v) => b.SetValue(ItemsSourceProperty, v);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate v) => b.SetValue(ItemTemplateProperty, v);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector v) => b.SetValue(ItemTemplateSelectorProperty, v);

        static void Rebuild(BindableObject b, INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (!(b is Layout<View> layout)) return;
            var handler = (NotifyCollectionChangedEventHandler)b.GetValue(HandlerProperty);
            if (handler == null)
            {
                handler = (s, e) => Internals.UiThread.Run(() => Fill(layout));
                b.SetValue(HandlerProperty, handler);
            }
            if (oldSource != null) oldSource.CollectionChanged -= handler;
            if (newSource != null) newSource.CollectionChanged += handler;
            Fill(layout);
        }

        static void Fill(Layout<View> layout)
        {
            // Any change to the source clears and rebuilds all children, and EmptyView is never
            // shown; Xamarin.Forms applies added, removed and replaced items one by one and shows
            // EmptyView for an empty source.
            layout.Children.Clear();
            var source = GetItemsSource(layout);
            if (source == null) return;
            foreach (var item in source)
            {
                var template = GetItemTemplate(layout) ?? GetItemTemplateSelector(layout);
                if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, layout);
                var made = template?.CreateContent();
                if (made is ViewCell vc) made = vc.View;
                View view = made as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                layout.Children.Add(view);
            }
        }
    }
}
